/*
 * Decides whether a string should be excluded by testing it against a list of filters that match
 * by prefix, suffix or substring. The outer list works as OR: the first matching filter excludes
 * the entity, and an empty list excludes nothing. A Multiple filter works as AND over its own
 * filters. GenerateFilter returns a plain filter for a single type and rule, or a Multiple for
 * several.
 */
using System;
using System.Collections.Generic;

namespace telneno
{
    //Does not support changing item values and respective collection order while searching(enumerating by foreach)
    public class ExclusionFilterHelper
    {
        public ExclusionFilterHelper(List<Filter> cFilter)
        {
            Filters = cFilter;
        }

        public ExclusionFilterHelper()
        {
            Filters = new List<Filter>();
        }

        public bool ShouldBeExcluded(string sEntity)
        {
            foreach (Filter oFilter in Filters)
            {
                if (oFilter.Evaluate(sEntity)) { return true; }
            }
            return false;
        }

        public List<Filter> Filters { get; set; }

        public static Filter GenerateFilter(FilterType eType, string sRule)
        {
            return GenerateFilter(new Dictionary<FilterType, string>()
            {
                {eType, sRule}
            });
        }

        /// <summary>
        /// Dictionary keys are unique, so a generated Multiple holds at most one filter per type;
        /// for example, {StartWith: "tmp", EndsWith: ".log"} matches "tmp1.log" but not "tmp1.txt".
        /// An empty dictionary returns null, and a Multiple key throws because no filter is built
        /// from it.
        /// </summary>
        public static Filter GenerateFilter(Dictionary<FilterType, string> cTypesRules)
        {
            Filter oFilter = null;
            foreach (KeyValuePair<FilterType, string> item in cTypesRules)
            {
                Filter oFilterRule = null;
                switch (item.Key)
                {
                    case FilterType.StartWith: oFilterRule = new StartWith(item.Value); break;
                    case FilterType.EndsWith: oFilterRule = new EndsWith(item.Value); break;
                    case FilterType.Contains: oFilterRule = new Contains(item.Value); break;
                    default:
                        throw new Exception(String.Format("Filter rule {0} unexpected", item.Key.ToString()));
                }

                if (cTypesRules.Count > 1)
                {
                    if (oFilter == null) { oFilter = new Multiple(); }
                    ((Multiple)oFilter).AddFilter(oFilterRule);
                }
                else
                {
                    oFilter = oFilterRule;
                }
            }
            return oFilter;
        }

        public enum FilterType
        {
            StartWith, EndsWith, Contains, Multiple
        }

        public abstract class Filter
        {
            protected Filter() { }

            /// <summary>
            /// Rule text, set by each subclass constructor through the protected field.
            /// </summary>
            public string Rule => m_sRule;
            
            public abstract bool Evaluate(string sEntity);

            public abstract FilterType GetFilterType();

            protected string m_sRule;
        }

        public class StartWith : Filter
        {
            public StartWith(string sRule) { m_sRule = sRule; }
            /// <summary>
            /// StartsWith and EndsWith with a string argument compare using the current culture,
            /// while Contains compares ordinally.
            /// </summary>
            public override bool Evaluate(string sEntity) => sEntity.StartsWith(m_sRule);
            public override FilterType GetFilterType() => FilterType.StartWith;
        }

        public class EndsWith : Filter
        {
            public EndsWith(string sRule) { m_sRule = sRule; }
            public override bool Evaluate(string sEntity) => sEntity.EndsWith(m_sRule);
            public override FilterType GetFilterType() => FilterType.EndsWith;
        }

        public class Contains : Filter
        {
            public Contains(string sRule) { m_sRule = sRule; }
            public override bool Evaluate(string sEntity) => sEntity.Contains(m_sRule);
            public override FilterType GetFilterType() => FilterType.Contains;
        }

        public class Multiple : Filter
        {
            public List<Filter> Filters { get; set; }

            public void AddFilter(Filter oFilterRule)
            {
                // The list is created on the first add; a Multiple built by GenerateFilter holds
                // at least two filters.
                if (Filters == null) { Filters =  new List<Filter>(); }
                Filters.Add(oFilterRule);
            }

            public override bool Evaluate(string sEntity)
            {
                //All must satisfy condition
                foreach (Filter oFilter in Filters)
                {
                    if (!oFilter.Evaluate(sEntity)) { return false; }
                }
                return true;
            }

            public override FilterType GetFilterType() => FilterType.Multiple;
        }
    }
}
