using System.IO;
using System.Xml.Serialization;

namespace JalmeVex
{

/**************************************************************************************************
 *   
 *    Class SmartImageDefinition: readable definition for a SmartImage
 *  
 *************************************************************************************************/

   [XmlRoot("image")]
   [XmlTypeAttribute("image")]
   public class SmartImageDefinition
   {
      /// <summary>
      /// Every layer element is collected into the array, in document order.
      /// </summary>
      [XmlElement("layer", typeof(SmartImageLayerDefinition))]
      public SmartImageLayerDefinition[] layers;
      [XmlElement ("zoom", typeof(SmartImageZoomDefinition))]
      public SmartImageZoomDefinition zoom = new SmartImageZoomDefinition();
      
      public static SmartImageDefinition FromXml(string xmlPath)
      {
         SmartImageDefinition result;
         using (var file = new StreamReader(xmlPath))
         {
            // The explicit root name must match the image element, since deserializing fails on
            // any other root.
            var s = new XmlSerializer(typeof(SmartImageDefinition), new XmlRootAttribute("image"));
            result = (SmartImageDefinition)s.Deserialize(file);
         }
         return result;
      }

   }
}
