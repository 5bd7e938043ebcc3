/*
 * Represents an address split into user name, domain and resource. It is built either from parts
 * or by parsing one string, and formats back as a bare or full address. The three fields start
 * empty and have no setters. A string rejected by the parser therefore yields an object whose
 * parts all stay empty.
 */
using System;
using System.Linq;

namespace AlreVik.Data
{
    public class CCJid
    {
        private string _username = string.Empty;
        private string _domain = string.Empty;
        private string _resource = string.Empty;

        public CCJid(string username, string domain, string resource)
        {
            _username = username;
            _domain = domain;
            _resource = resource;
        }

        public CCJid(string jidStr)
        {
            // Parsing needs a non-empty string with exactly one '@', not in first place. For
            // example, "agent1@host/pc" gives agent1, host and pc.
            if (!String.IsNullOrEmpty(jidStr) 
                && jidStr.IndexOf('@') > 0 
                && jidStr.IndexOf('@') == jidStr.LastIndexOf('@'))
            {
                string[] result = null;

                if (jidStr.Contains("/"))
                {
                    var resultSplit = jidStr.Split('/');
                    // Only the piece right after the first '/' becomes the resource, so "a@b/c/d"
                    // keeps c.
                    _resource = resultSplit[1];
                    result = resultSplit[0].Split('@');
                }
                else
                {
                    result = jidStr.Split('@');
                }

                _username = result[0];
                _domain = result[1];
            }
        }

        public string UserName
        {
            get { return _username; }
        }

        public string Domain
        {
            get { return _domain; }
        }

        public string Resource
        {
            get { return _resource; }
        }

        public string BareJid()
        {
            return String.Format("{0}@{1}", _username, _domain);
        }

        public string FullJid()
        {
            // The resource is appended only when non-empty, so a parsed "a@b" formats back as
            // "a@b".
            if (!String.IsNullOrEmpty(_resource))
            {
                return String.Format("{0}@{1}/{2}", _username, _domain, _resource);
            }
            else
            {
                return String.Format("{0}@{1}", _username, _domain);
            }
        }
    }
}
