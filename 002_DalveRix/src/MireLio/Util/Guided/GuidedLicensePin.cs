/*
 * Holds one guided licence PIN read from JSON and derives display text from its status string.
 * fromJson sets each string field to empty text when it is missing and leaves the dates null when
 * absent or unparsable.
 */
using Newtonsoft.Json.Linq;
using System;

namespace MireLio.Util.Guided
{
    public class GuidedLicensePin
    {
        public DateTime? assigned_at { get; set; }

        public DateTime? activated_at { get; set; }

        /// <summary>
        /// Ignores case and surrounding spaces, so " Available " can be activated.
        /// </summary>
        public bool canActivate => (status ?? "").Trim().ToLowerInvariant() == "available";

        public string maskedPin => GuidedService.maskGuidedPin(pin);

        public string statusText
        {
            get
            {
                // Unlike canActivate, nothing is trimmed here: status "Used" gives "This PIN is
                // used".
                if (!canActivate)
                    return "This PIN is " + (status ?? "").ToLowerInvariant();
                return "Ready to activate";
            }
        }

        public string statusTitle
        {
            get
            {
                if (string.IsNullOrEmpty(status))
                    return "";
                // Raises the first letter and lowers the rest, so "aCTIVATED" becomes "Activated".
                return char.ToUpperInvariant(status[0]).ToString() + status.Substring(1).ToLowerInvariant();
            }
        }

        public static GuidedLicensePin fromJson(JObject json)
        {
            var result = new GuidedLicensePin
            {
                pin = json["pin"]?.ToString() ?? "",
                pin_id = json["pin_id"]?.ToString() ?? "",
                status = json["status"]?.ToString() ?? "",
                exam_name = json["exam_name"]?.ToString() ?? ""
            };
            // DateTime.TryParse uses the current culture. A missing field gives a null string,
            // which fails to parse and leaves the date null.
            result.assigned_at = DateTime.TryParse(json["assigned_at"]?.ToString(), out DateTime assigned) ? assigned : (DateTime?)null;
            result.activated_at = DateTime.TryParse(json["activated_at"]?.ToString(), out DateTime activated) ? activated : (DateTime?)null;
            return result;
        }

        public string pin { get; set; } = "";

        public string pin_id { get; set; } = "";

        public string status { get; set; } = "";

        public string exam_name { get; set; } = "";
    }
}
