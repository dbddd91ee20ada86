/*
 * Abstract base for dictionary entries holding a numeric code, two names and a start date with an
 * optional end date; ToString returns the plain name, which is null while unset.
 */
using System;
using EdExtensions;

namespace VeldeLin
{
    public abstract class BaseSoDictionaryItem : ILimitedLifetime
    {
        public int code
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public string nameBel
        {
            get;
            set;
        }

        public DateTime startDate
        {
            get;
            set;
        }

        public DateTime? endDate
        {
            get;
            set;
        }

        public override string ToString()
        {
            return name;
        }

        public string GetNameForServiceFile()
        {
            // Prefixes the bracketed code to the name, so code 12 with name "A" gives "[12] A".
            return string.Format("[{0}] {1}", code, name);
        }
    }
}
