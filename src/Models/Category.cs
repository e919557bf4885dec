/*
 * Data of one category node. The tree is held through Parent, the id of the node above, and
 * Children, the nodes below. Name comes with English and French variants, and the boolean flags
 * are plain settable values with no logic here.
 */
using System.Collections.Generic;

namespace RadiologyMeasurements.Models
{
    public class Category
    {
        public long? CategoryId { get; set; }
        public string Name { get; set; }
        public string NameEn { get; set; }
        public string NameFr { get; set; }
        public string Image { get; set; }
        public string Description { get; set; }
        public bool Locked { get; set; }
        public bool Man { get; set; }
        public bool Woman { get; set; }
        public bool Child { get; set; }
        public bool Card { get; set; }
        /// <summary>
        /// True for a measure, which has no subcategories.
        /// </summary>
        public bool Leaf { get; set; }
        public long? Parent { get; set; }
        public List<Category> Children { get; set; }
    }
}
