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
            // The root name comes from the class's XmlRoot, so the runtime reuses one serializer
            // for every file; one made with an explicit root is generated anew each time.
            var s = new XmlSerializer(typeof(SmartImageDefinition));
            result = (SmartImageDefinition)s.Deserialize(file);
         }
         return result;
      }

   }
}
