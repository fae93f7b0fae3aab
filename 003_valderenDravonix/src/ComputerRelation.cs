using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// A group, location or region (Type); ClientCount is filled in by the server when listed.
    /// </summary>
    [DataContract]
    public class ComputerRelation
    {
        [DataMember]
        public int RelationID { get; set; }

        [DataMember]
        public ComputerRelationType Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int DisplayOrder { get; set; }

        [DataMember]
        public int ClientCount { get; set; }

        /// <summary>
        /// Takes the editable values; the ID and the type stay.
        /// </summary>
        public void Update(ComputerRelation relation)
        {
            Name = relation.Name;
            Description = relation.Description;
            DisplayOrder = relation.DisplayOrder;
        }
    }
}
