using System.Xml;

namespace TALDAVIA.Base
{
    public static class XML
    {
        /// <summary>
        /// Reads on from the current node to the next element node (a child, a sibling or one
        /// further on), passing over text, comments and end tags; at the end of the input the
        /// reader is left at its end.
        /// </summary>
        public static void MoveToNextElement(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                    return;
            }
        }
    }
}
