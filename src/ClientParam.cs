/*
 * Holds the two values read from the incoming JSON, the target path and the editor name, keyed by
 * the property names FilePath and Editor.
 */
using System.Runtime.Serialization;

namespace Telescape
{
    [DataContract(Name = "Customer", Namespace = "http://www.sample-vendor.example")]
    class ClientParam
    {
        private string filePath;
        [DataMember]
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private string editor;

        [DataMember]
        public string Editor
        {
            get { return editor; }
            set { editor = value; }
        }
    }
}
