/*
 * Decides whether a client's version tag predates the patient encryption tag 2020.1.2. Tags of the
 * form year.version.revision are parsed into a private Tag type and compared field by field. The
 * debug tag '?.?.?' and any tag that fails to parse become special subclasses that rank above
 * every parsed tag, so such clients are never reported as older. The two obsolete checks ignore
 * their arguments and return fixed success values.
 */
using System;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    public class VersionChecker
    {
        #region Tag implementation
        /// <summary>
        /// Implements version comparison for versions specified using tags
        /// with 3 levels: year.version.revision, for example 2020.1.2.
        /// </summary>
        private class Tag : IComparable<Tag>
        {
            public int Year { get; private set; }
            public int Version { get; private set; }
            public int Revision { get; private set; }

            /// <summary>
            /// The debug literal is tested first because int.Parse would throw on '?'. Any failure
            /// while parsing yields UnspecifiedTag, including a null name, fewer than three parts
            /// or a non-numeric part. Parts after the third are ignored, so '2020.1.2.7' reads as
            /// 2020.1.2.
            /// </summary>
            public static Tag CreateTag(string name)
            {
                try
                {
                    if (name.Equals("?.?.?"))
                    {
                        return new DebugTag();
                    }

                    return new Tag(name);
                }
                catch
                {
                    return new UnspecifiedTag();
                }
            }

            private Tag(string name)
            {
                string[] split = name.Split('.');

                Year = int.Parse(split[0]);
                Version = int.Parse(split[1]);
                Revision = int.Parse(split[2]);
            }

            /// <summary>
            /// Used only by the two special subclasses. Their comparison ignores these fields,
            /// which show up only in ToString as the current UTC year followed by .0.0.
            /// </summary>
            private Tag()
            {
                Year = DateTime.UtcNow.Year;
                Version = 0;
                Revision = 0;
            }

            public override string ToString()
            {
                return $"{Year}.{Version}.{Revision}";
            }

            private class DebugTag : Tag
            {
                /// <summary>
                /// Dummy-tag to use when debugging.
                /// </summary>
                public const string Name = "?.?.?";

                public DebugTag() : base()
                {
                }

                /// <summary>
                /// Ranks above every parsed tag and equal to the other special tag kinds.
                /// </summary>
                public override int CompareTo(Tag other)
                {
                    if (other is DebugTag || other is UnspecifiedTag)
                    {
                        return 0;
                    }

                    return 1;
                }
            }

            private class UnspecifiedTag : Tag
            {
                public UnspecifiedTag() : base()
                {
                }

                public override int CompareTo(Tag other)
                {
                    if (other is DebugTag || other is UnspecifiedTag)
                    {
                        return 0;
                    }

                    return 1;
                }
            }

            #region IComparable

            /// <summary>
            /// The operators dispatch on the left operand's CompareTo, so a special tag must be on
            /// the left to get its override. A parsed tag on the left compares against the special
            /// tag's current-year fields instead.
            /// </summary>
            public static bool operator <(Tag a, Tag b)
                => a.CompareTo(b) < 0;

            public static bool operator >(Tag a, Tag b)
                => a.CompareTo(b) > 0;

            public static bool operator <=(Tag a, Tag b)
                => a.CompareTo(b) <= 0;

            public static bool operator >=(Tag a, Tag b)
                => a.CompareTo(b) >= 0;

            /// <summary>
            /// Compares year, then version, then revision, stopping at the first difference. For
            /// example, 2020.1.1 against 2020.1.2 ties on year and version and returns a negative
            /// result from revision.
            /// </summary>
            public virtual int CompareTo(Tag other)
            {
                var result = Year.CompareTo(other.Year);
                if (result == 0)
                {
                    result = Version.CompareTo(other.Version);
                    if (result == 0)
                    {
                        result = Revision.CompareTo(other.Revision);
                    }
                }

                return result;
            }

            #endregion
        }
        #endregion

        private static Tag PatientEncryptionTag = Tag.CreateTag("2020.1.2");

        /// <summary>
        /// Ignores both numbers and always reports success.
        /// </summary>
        [Obsolete("Use method with ''-Ex'' suffix instead")]
        public static bool CheckAppVersion(int appVersion, int protocolVersion)
        {
            return true;
        }
        
        /// <summary>
        /// Returns a Data element holding True regardless of the arguments.
        /// </summary>
        [Obsolete("Use method with ''-Ex'' suffix instead")]
        public static XElement CheckPatientPanelAppVersion(int appVersion, int protocolVersion)
        {
            return new XElement("Data", "True");
        }

        /// <summary>
        /// For example, '2019.9.9' or '2020.1.1' gives true, while '2020.1.2', '?.?.?' or an
        /// unparseable tag gives false.
        /// </summary>
        public static bool IsClientOlderThanPatientEncryption(string tag)
        {
            return Tag.CreateTag(tag) < PatientEncryptionTag;
        }
    }
}
