/*
 * Declares a type with no members of its own.
 */
namespace AlreVik.Data
{
    public class CCLoginSuccess
    {      
    }

}
