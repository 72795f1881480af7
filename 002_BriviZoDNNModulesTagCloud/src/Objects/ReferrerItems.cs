/*
 * Carries one referrer string as a plain settable property.
 */
namespace BriviZo.DNN.Modules.TagCloud.Objects
{
    public class ReferrerItems
    {
        /// <summary>
        /// Starts as null until a value is assigned.
        /// </summary>
        public string Referrer { get; set; }
    }
}
