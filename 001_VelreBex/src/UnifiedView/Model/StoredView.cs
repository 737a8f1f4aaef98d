/*
 * Saved view record whose ViewContent holds the view XML as Base64-encoded UTF-8, with View
 * converting in both directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Equ;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    public class StoredView : MemberwiseEquatable<StoredView>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string DescriptionText { get; set; }
        [JsonProperty("global")]
        public bool IsGlobal { get; set; }
        [JsonProperty("view")]
        public string ViewContent { get; set; }
        public string Guid { get; set; }

        /// <summary>
        /// View is kept out of JSON and equality because it comes from ViewContent; each read
        /// parses a fresh UnifiedView, so changes to it persist only when it is assigned back.
        /// </summary>
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public UnifiedView View
        {
            get
            {
                // Any failure in Base64 decoding or XML parsing writes the message to the console
                // and returns null.
                try
                {
                    byte[] data = Convert.FromBase64String(ViewContent);
                    string xml = Encoding.UTF8.GetString(data);
                    var view = new UnifiedView(xml);
                    view.Guid = this.Guid;
                    return view;
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }
            set
            {
                // Assigning null leaves ViewContent and Guid unchanged; otherwise both are
                // replaced from the view.
                if (value != null)
                {
                    Guid = value.Guid;
                    byte[] data = Encoding.UTF8.GetBytes(value.ToXml(false));
                    ViewContent = Convert.ToBase64String(data);
                }
            }
        }
    }
}
