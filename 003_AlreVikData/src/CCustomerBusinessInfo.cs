namespace AlreVik.Data
{
    /// <summary>
    /// Business contact details. Every field is a string and stays null until set.
    /// </summary>
    public class CCustomerBusinessInfo
    {
        /// <summary>
        /// 商家ID
        /// </summary>
        public string BusinessId { get; set; }

        /// <summary>
        /// 商家名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 商家地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 商家邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 商家电话
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Contact { get; set; } 
        
    }
}
