/*
 * Holds three rule texts and a deception element. The four-argument constructor replaces every
 * occurrence of the placeholder text DeceptionElement in the deception rules with the element.
 * IsCorrectConfiguration reports all empty fields together by appending one tagged note per field.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class YaraConfiguration
    {
        public const string DECEPTION_ARG_TO_REPLACE = "DeceptionElement";

        /// <summary>
        /// The parameterless constructor performs no substitution, so rules set later through the
        /// properties keep any placeholder.
        /// </summary>
        public YaraConfiguration()
        {
        }

        public YaraConfiguration(string yaraBehaviorRules, string yaraDBRules, string yaraDeceptionRules, string deceptionElement)
        {
            BehaviorRules = yaraBehaviorRules;
            DBRules = yaraDBRules;
            DeceptionRules = yaraDeceptionRules;
            DeceptionElement = deceptionElement;
            ApplyCustomDeceptionRules();
        }

        public string BehaviorRules { get; set; }

        public string DBRules { get; set; }

        public string DeceptionRules { get; set; }

        public string DeceptionElement { get; set; }

        /// <summary>
        /// validates the configuration - checks if everything was set
        /// </summary>
        /// <param name="badConfigDetails">if the configuration is false - can return string with a description of the failure</param>
        /// <returns>true if configuration is valid, false otherwise</returns>
        public bool IsCorrectConfiguration(out string badConfigDetails)
        {
            var retVal = true;
            badConfigDetails = string.Empty;

            // With only DBRules and DeceptionElement empty, the details end as
            // "(DBRules::Empty)(DeceptionElement::Empty)" and the result is false.
            if (string.IsNullOrEmpty(BehaviorRules))
            {
                retVal = false;
                badConfigDetails = string.Format("{0}(BehaviorRules::Empty)", badConfigDetails);
            }

            if (string.IsNullOrEmpty(DBRules))
            {
                retVal = false;
                badConfigDetails = string.Format("{0}(DBRules::Empty)", badConfigDetails);
            }

            if (string.IsNullOrEmpty(DeceptionRules))
            {
                retVal = false;
                badConfigDetails = string.Format("{0}(DeceptionRules::Empty)", badConfigDetails);
            }

            if (string.IsNullOrEmpty(DeceptionElement))
            {
                retVal = false;
                badConfigDetails = string.Format("{0}(DeceptionElement::Empty)", badConfigDetails);
            }

            return retVal;
        }

        /// <summary>
        /// Runs once, at construction; a later change to DeceptionElement is not applied. A null
        /// DeceptionRules throws, and a null or empty element removes the placeholders.
        /// </summary>
        private void ApplyCustomDeceptionRules()
        {
            this.DeceptionRules = DeceptionRules.Replace(DECEPTION_ARG_TO_REPLACE, DeceptionElement);
        }
    }
}
