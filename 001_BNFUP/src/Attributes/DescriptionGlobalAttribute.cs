/*
 * Localized variants of the description, category and display-name attributes. Each one stores a
 * resource key and, on first read, swaps it for the string that the application's resource manager
 * holds for the current thread's culture. A per-instance flag makes that lookup happen once, so
 * the culture active at the first read fixes the text for the instance's lifetime.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace BNFUP.Attributes
{
    public class DescriptionGlobalAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Cleared after the first lookup, so later reads return the cached DescriptionValue
        /// without consulting the resources again.
        /// </summary>
        private bool m_bTranslate = true;

        public DescriptionGlobalAttribute(string id)
            : base(id)
        {
        }

        public override string Description
        {
            get
            {
                if (m_bTranslate)
                {
                    DescriptionValue = Properties.Resources.ResourceManager.GetString(base.Description, Thread.CurrentThread.CurrentCulture);
                    m_bTranslate = false;
                }
                return DescriptionValue;
            }
        }
    }

    public class CategoryGlobalAttribute : CategoryAttribute
    {
        private bool m_bTranslate = true;

        public CategoryGlobalAttribute(string id) : base(id) 
        { 
        }

        /// <summary>
        /// The base Category getter calls this to localize. Only the first call here translates;
        /// any later call passes the value through unchanged.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            if (m_bTranslate)
            {
                m_bTranslate = false;
                return Properties.Resources.ResourceManager.GetString(value, Thread.CurrentThread.CurrentCulture);
            }
            else
                return value;
        }
    }

    public class DisplayNameGlobalAttribute : DisplayNameAttribute
    {
        private bool m_bTranslate = true;

        public DisplayNameGlobalAttribute(string id) : base(id) { }

        public override string DisplayName
        {
            get
            {
                if (m_bTranslate)
                {
                    DisplayNameValue = Properties.Resources.ResourceManager.GetString(base.DisplayName, Thread.CurrentThread.CurrentCulture);
                    m_bTranslate = false;
                }
                return DisplayNameValue;
            }
        }
    }

}
