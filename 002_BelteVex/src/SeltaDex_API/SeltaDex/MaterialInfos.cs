/*
 * Holds one element-and-material pairing as plain public fields, with no behaviour of its own.
 */
namespace SeltaDex
{
    public class MaterialInfos
    {
        public string elementName;
        public string elementtype;
        public string elementUuid;

        public string elementCategory;
        public string materialName;
        public string materialType;
        public string materialUuid;
        public double materialVolume;
        public string elementRevitCategory;
        /// <summary>
        /// Stored as a string rather than a bool.
        /// </summary>
        public string isStructural;
    }
}
