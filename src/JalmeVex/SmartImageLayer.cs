using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace JalmeVex
{


/**************************************************************************************************
 *   
 *   Class SmartImageLayer: a single progressive level of detail for a SmartImage with content, 
 *   outer, and tile sizes. All tiles display upside-down!
 *
 *************************************************************************************************/
   
[XmlTypeAttribute("layer")]
[XmlRootAttribute("layer")]
    public class SmartImageLayerDefinition
    {
        [XmlAttribute("lod")]
        public int lod;
        [XmlAttribute("width")]
        public int width;
        [XmlAttribute("height")]
        public int height;
        [XmlAttribute("tile_width")]
        public int tile_width;
        [XmlAttribute("tile_height")]
        public int tile_height;
        [XmlAttribute("src")]
        public string src = "";
        [XmlAttribute("extension")]
        public string extension = "jpg";
        [XmlElement("tile")]
        public SmartImageTileDefinition[] tiles;
   }


/**************************************************************************************************
 *   End of SmartImageLayerDefinition
 *************************************************************************************************/

public class SmartImageLayer
{
   public int rows {get; private set;}          // total number of rows
   public int cols {get; private set;}          // total number of cols
   public int contentWidth {get; private set;}          // total width of image
   public int contentHeight {get; private set;}          // total height of image
   public int outerWidth { get; private set; }  // total grid width
   public int outerHeight { get; private set; } // total grid height
   public int tileWidth { get; private set; } // tile width
   public int tileHeight { get; private set; } // tile height
   public readonly int LOD;           // level of detail
   public readonly GameObject gameObject;
   private SmartImageTile[,] tiles;
   public SmartImageLayerStatus status;
   public bool _transparent = false;
   public DataLoader loader = null;

   // If no tileWidth, tile width == image width,
   // If no tileHeight, tile height == image height
   public SmartImageLayer(int contentWidth=0, int contentHeight=0, int LOD=0, int tileWidth=0, int tileHeight=0)
   {
      this.LOD = LOD;
      this.contentWidth = contentWidth;
      this.contentHeight = contentHeight; 
      // A zero tile size means one tile spans the whole image.
      this.tileWidth = (tileWidth!=0? tileWidth : contentWidth);
      this.tileHeight = (tileHeight!=0 ? tileHeight : contentHeight);
      gameObject = new GameObject("LOD_" + LOD);
      // A layer with no size yet gets no tiles until FillWithTexture or a loader callback calls
      // Generate.
      if (contentWidth > 0 && contentHeight > 0)
         Generate();
   }

   // Calculates rows, cols, outerWidth, outerHeight, and generates tiles of the right size
   private void Generate()
   {
      tileWidth = (tileWidth != 0 ? tileWidth : contentWidth);
      tileHeight = (tileHeight != 0 ? tileHeight : contentHeight);
      // Partial tiles round up: 1000 high with 256-high tiles gives 4 rows and an outer height of
      // 1024.
      rows = Mathf.CeilToInt(1.0f * contentHeight / tileHeight);
      cols = Mathf.CeilToInt(1.0f * contentWidth / tileWidth);
      outerWidth = tileWidth * cols;
      outerHeight = tileHeight * rows;
      tiles = new SmartImageTile[rows, cols];
      GenerateTiles();
   }

   /// <summary>
   /// Fills in the tiles of the layer with information about the texture as in a single large tile.
   /// </summary>
   /// <param name="texture"></param>
   public void FillWithTexture(Texture2D texture)
   {
      contentWidth = texture.width;
      contentHeight = texture.height;
      Generate();
      // A single-texture layer has one tile, since tile size defaulted to the full content size.
      Tile(0, 0).SetTexture(texture);
      status = SmartImageLayerStatus.Loaded;
   }

   /// <summary>
   /// Sets all tiles to a given transparency
   /// </summary>
   /// <param name="transparent">Whether the tiles should be transparent or not</param>
   /// <param name="opacity">The opacity of the tiles</param>
   public void SetTransparent (bool transparent, float opacity=1.0f)
   {
      _transparent = transparent;
      if (tiles != null)
      {
         for (int row = tiles.GetLowerBound(0); row <= tiles.GetUpperBound(0); row++)
         {
            for (int col = tiles.GetLowerBound(1); col <= tiles.GetUpperBound(1); col++)
            {
               tiles[row, col].SetTransparent(transparent, opacity);
            }
         }
      }
   }

   /// <summary>
   /// Creates a layer with a single tile based off a Unity Texture
   /// </summary>
   /// <param name="texture">The source texture</param>
   /// <param name="LOD">The level of detail the texture represents</param>
   /// <returns></returns>
   public static SmartImageLayer FromTexture(Texture2D texture, int LOD = 0)
   {
      var result = new SmartImageLayer(0, 0, LOD, 0,0);
      result.FillWithTexture(texture);      
      return result;
   }

   public static SmartImageLayer FromFile(string path, int LOD = 0, DataLoader loader = null)
   {
      SmartImageLayer layer = null;
      if (loader != null)
      {
         layer = new SmartImageLayer(0, 0, LOD, 0, 0);
         loader.Load(path, layer, null, 
          (failedItem) => { UnityEngine.Debug.LogError(failedItem.error); },
          (item) => { var l = item.key as SmartImageLayer;
                           // Size is known only when the data arrives, so tiles are generated
                           // inside the callback.
                           var t = TextureFromData(item.data as byte[]);
                           l.contentWidth = t.width;
                           l.contentHeight = t.height;
                           l.Generate();
                           l.Tile(0, 0).SetTexture(t);
                           l.status = SmartImageLayerStatus.Loaded; 
                        });

      } else
      {
         var texture = TextureFromFile(path);
         if (texture != null)
         {
            layer = FromTexture(texture, LOD);
         }
         else
         {
            UnityEngine.Debug.LogError("Texture error: " + path);
         }
      }
      return layer;
   }

   /// <summary>
   /// Creates an entire layer and its grid of tiles using an SmartImageLayerDefinition
   /// </summary>
   /// <param name="def">The layer definition</param>
   /// <returns></returns>
   public static SmartImageLayer FromDefinition(SmartImageLayerDefinition def, 
      string urlPrefix="", DataLoader loader=null)
   {
      SmartImageLayer result = new SmartImageLayer(def.width, def.height, def.lod, 
         def.tile_width, def.tile_height);
      result.loader = loader;
      // generate a list of all tiles
      var tileDefs = new List<SmartImageTileDefinition>();
      if (def.tiles != null)
      {
         tileDefs.AddRange(def.tiles);
      }
      // if there are no tile definitions
      if (tileDefs.Count == 0)
      {
         // Without tile elements, a multi-tile layer reads files src0, src1, ... in row-major
         // order.
         if (result.rows > 1 || result.cols > 1)
         {
            int tileNumber = 0;
            for (var row = 0; row < result.rows; row++)
            {
               for (var col = 0; col < result.cols; col++)
               {
                  var src = def.src + (tileNumber++) + "." + def.extension;
                  tileDefs.Add(new SmartImageTileDefinition() { row = row, col = col, src = src });
               }
            }
         } else
         {
            if (def.src != "")
               tileDefs.Add(new SmartImageTileDefinition() { row=0, col=0, src = def.src});
         }
      }
      result.status = SmartImageLayerStatus.Loading;
      if (loader != null)
      {
         // The counter reaches zero only after every tile has loaded; a failed tile leaves the
         // layer in Loading.
         int loadCounter = 0;
         foreach (var tile in tileDefs)
         {
            loadCounter++;
            tile.src = Path.Combine(urlPrefix, tile.src);
            loader.Load(tile.src, result.Tile(tile.row, tile.col), null,
             failedItem => { UnityEngine.Debug.LogError(failedItem.error); },
              (item) => {
                 var t = item.key as SmartImageTile;
                 t.SetTexture(TextureFromData(item.data as byte[]));
                 // The counter is incremented per tile before any callback can finish only if the
                 // loader calls back asynchronously.
                 if (--loadCounter == 0)
                 {
                    result.status = SmartImageLayerStatus.Loaded;
                 };
              }) ;
         }
      }
      else {
         // if there is no loader, then just load all given tile definitions synchronously.
         foreach (var tile in tileDefs)
         {
               var src = Path.Combine(urlPrefix, tile.src);
                result.Tile(tile.row, tile.col).SetTexture(TextureFromFile(src));
         }
         result.status = SmartImageLayerStatus.Loaded;
      }
      return result;
   }
   /// <summary>
   /// Unloads the layer and destroys the textures referenced by its tiles
   /// </summary>
   /// <param name="destroyTextures"></param>
    public void Unload(bool destroyTextures)
    {
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                SmartImageTile tile = Tile(row, col);
                if (tile != null)
                {
                    if (loader != null)
                   {
                        loader.Unload(Tile(row, col));
                    }
                    // Reads material, which makes a per-renderer material instance if one is not
                    // already in use.
                    Texture texture = tile.gameObject.GetComponent<MeshRenderer>().material.mainTexture;
                    if (texture!= null & destroyTextures)
                        UnityEngine.Object.Destroy(texture);
                }
            }
        }
        status = SmartImageLayerStatus.Empty;
    }

   /// <summary>
   /// Creates an entire layer from an xml text file
   /// </summary>
   /// <param name="xmlPath">Full path of an xml file</param>
   /// <returns></returns>
   public static SmartImageLayer FromXML (string xmlPath, bool loadTextures=true, DataLoader loader=null)
   {
      SmartImageLayer result = null;
      SmartImageLayerDefinition def = null;
      using (var file = new StreamReader(xmlPath))
      {
         var s = new XmlSerializer(typeof(SmartImageLayerDefinition));
         def = (SmartImageLayerDefinition)s.Deserialize(file);
      }
      if (def != null)
      {
         if (loadTextures)
         {
            result = FromDefinition(def, Path.GetDirectoryName(xmlPath), loader);
         }
         else
         {
            result = new SmartImageLayer(def.width, def.height, def.lod, def.tile_width, def.tile_height);
         }
      }
      return result;
   }

   /// <summary>
   /// Returns an individual tile
   /// </summary>
   /// <param name="row"></param>
   /// <param name="col"></param>
   /// <returns></returns>
   public SmartImageTile Tile (int row, int col)
   {
      // Only upper bounds are checked; a negative row or column still indexes the array.
      if (row < rows && col < cols)
         return tiles[row, col];
      else return null;
   }

   private void GenerateTiles ()
   {
      // FIND THE STARTING PLACE TO PUT THE TILES
      float cy = 0.5f;       // centered at 0 (the center of the SmartImage)
      for (int row = 0; row < rows; row ++)
      {
         // Tile heights are fractions of the content height, so the full tile column spans height
         // 1.
         float height = 1.0f * tileHeight / contentHeight;
         float startx = -0.5f;
         float uvHeight = 1.0f;          // part of the tile texture's height shown (less in a partial last row)
         // if the layer contains more than one tile, handle situation where the image is not cleanly divisible
         if (row == rows-1 && rows > 1)
         { 
            // The last row gets the leftover fraction: content 1000 and tiles 256 leave 232/1000.
            height = 1.0f * (contentHeight - tileHeight * (rows - 1)) / contentHeight;
            uvHeight = 1.0f * (contentHeight - (rows - 1)* tileHeight - 1) / tileHeight;
         }

         // Rows are laid out from the top edge at 0.5 downward.
         cy = cy - height;
         for (int col = 0; col < cols; col++)
         {
            float nextWidth = 1.0f * tileWidth / contentWidth;
            float uvWidth = 1.0f;          // part of the tile texture's width shown (less in a partial last column)
            // if the layer contains more than one tile, handle image that is not cleanly divisible
            if (col == cols - 1 && cols > 1)
            {
               // The last column gets the leftover width fraction, the same way as the last row.
               nextWidth = 1.0f * (contentWidth - tileWidth * (cols - 1)) / contentWidth;
               uvWidth = 1.0f * (contentWidth - (cols - 1) * tileWidth - 1) / tileWidth;
            }
            var tile = new SmartImageTile(nextWidth, height, uvWidth, uvHeight);
            // add it to the hierarchy
            tile.gameObject.transform.SetParent(gameObject.transform, false);
            // move it into its place (center of tile at OffsetX, OffsetY)
            var position = new Vector3(startx, cy, 0.0f);
            tile.gameObject.transform.SetPositionAndRotation(position, Quaternion.identity);
            // track it by its name as a debug tool
            tile.gameObject.name = "tile_" + row.ToString("D3") + "_" + col.ToString("D3");
            tile.SetTransparent(_transparent, 1.0f);
            tiles[row, col] = tile;
            // Move to the right for the next texture
            startx = startx + nextWidth;
         }
      }
   }

   /// <summary>
   /// Creates a Unity Texture from some underlying file data
   /// </summary>
   /// <param name="path">Path to the file on disk</param>
   /// <returns></returns>
    private static Texture2D TextureFromFile(string path)
   {
      if (File.Exists(path))
      {
         Texture2D texture = TextureFromData(File.ReadAllBytes(path));
        if (texture != null)
        {
           texture.name = Path.GetFileNameWithoutExtension(path);
           return texture;
        }
      }
      return null;
   }

   private static Texture2D TextureFromData(byte[] data)
    {
        // The 64x64 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D texture = new Texture2D(64, 64, TextureFormat.DXT5, false);
        if (texture.LoadImage(data))
        {
            texture.wrapMode = TextureWrapMode.Clamp;
            // Passing true makes the texture non-readable and frees its CPU-side copy after
            // upload.
            texture.Apply(false, true);
            return texture;
        }
        return null;
    }

}

}
