/*
 * Holds one parsed script's source file path, its token lines and a set of flags and settings, all
 * kept as plain mutable state with no validation. The path is exposed three ways: File gives only
 * the file name, FullPath the whole path and Dir its directory. Each of the three yields an empty
 * string when no path is set. The token list is created once and handed out by reference, so
 * callers fill and read it in place.
 */
using System.Collections.Generic;
using System.IO;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Core;

namespace ZensaLix.IRC.Scripting
{
    internal class CoreScript
    {
        private string file;
        /// <summary>
        /// The outer list holds one inner list per token sequence; the field is readonly but its
        /// contents are not, and Tokens returns this same instance.
        /// </summary>
        private readonly List<List<Token>> tokens = new List<List<Token>>();
        /// <summary>
        /// Starts as an empty array rather than null, so readers can take its Length without a null
        /// check.
        /// </summary>
        private string[] triggerParams = new string[0];
        private string group = string.Empty;
        private bool local = false;
        private bool menu = false;
        private int parentMenu;
        private int menuDepth;
        private bool regex = false;
        private bool notHalted = false;
        private bool onlyOps = false;
        private bool notMe = false;
        private bool me = false;
        private bool before = false;

        internal CoreScript(string file)
        {
            this.file = file;
        }

        internal List<List<Token>> Tokens
        {
            get
            {
                return tokens;
            }
        }

        internal int MenuDepth
        {
            get { return menuDepth; }
            set { menuDepth = value; }
        }

        /// <summary>
        /// The setter stores the value as given while the getter strips directories, so setting
        /// "scripts/a.txt" reads back as "a.txt".
        /// </summary>
        internal string File
        {
            get
            {
                if (!string.IsNullOrEmpty(file))
                {
                    return Path.GetFileName(file);
                }
                else
                {
                    return string.Empty;
                }
            }
            set { file = value; }
        }

        internal string FullPath
        {
            get
            {
                if (!string.IsNullOrEmpty(file))
                {
                    return file;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns empty for a null or empty path; otherwise Path.GetDirectoryName, which yields an
        /// empty string for a bare file name such as "a.txt".
        /// </summary>
        internal string Dir
        {
            get
            {
                if (string.IsNullOrEmpty(file))
                {
                    return string.Empty;
                }
                else
                {
                    return Path.GetDirectoryName(file);
                }
            }
        }

        internal string[] TriggerParams
        {
            get { return triggerParams; }
            set { triggerParams = value; }
        }

        internal bool Menu
        {
            get { return menu; }
            set { menu = value; }
        }

        internal int ParentMenu
        {
            get { return parentMenu; }
            set { parentMenu = value; }
        }

        internal string Group
        {
            get { return group; }
            set { group = value; }
        }

        internal bool Regex
        {
            get { return regex; }
            set { regex = value; }
        }

        internal bool NotHalted
        {
            get { return notHalted; }
            set { notHalted = value; }
        }

        internal bool OnlyOps
        {
            get { return onlyOps; }
            set { onlyOps = value; }
        }

        internal bool NotMe
        {
            get { return notMe; }
            set { notMe = value; }
        }

        internal bool Me
        {
            get { return me; }
            set { me = value; }
        }

        internal bool Before
        {
            get { return before; }
            set { before = value; }
        }

        internal bool Local
        {
            get { return local; }
            set { local = value; }
        }
    }
}
