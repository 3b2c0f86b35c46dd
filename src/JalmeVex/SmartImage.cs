using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeVex
{

/**************************************************************************************************
 *   
 *   Class SmartImage: an immersive, zoomable, progressively loaded image from a single file, 
 *   a group of appropriately named files, or from an XML description
 *
 *************************************************************************************************/
   
public class SmartImage : MonoBehaviour
{
   public const int MAXLOD = 5;          // maximum number of levels of detail
   public const float LAYER_SEPARATION = 1.0f;

   public SmartImageDefinition definition;
   private string path = "";                         // root path of definitions
   /// <summary>
   /// Indexed by level of detail, so every LOD must be within 0 to MAXLOD-1.
   /// </summary>
   private SmartImageLayer[] layers = new SmartImageLayer[MAXLOD];
   private Vector2 _size = new Vector3(0, 0, 0); // in world space
   public float aspect { get; private set; }    // identical between levels
   public bool keepInViewport = true;              // automatically adjust view to be within the viewport
   private float _opacity = 1.0f;                    // opacity of entire image system
   private Vector3 _scale = new Vector3(1, 1, 1); // current image scale based on zooming
   Rect _viewport = new Rect(0, 0, 0, 0);          // entire image must be visible within this

   /// <summary>
   /// Gets or sets the pixel size of the image
   /// </summary>
   public Vector2 size
   {
      get { return _size; }
      set { SetSize(value); }
   }

    public Rect viewport
    {
        get { return _viewport; }
        set { SetViewport(value); }
    }

   /// <summary>
   /// Gets or sets the opacity of the image from 0.0 (transparent) to 1.0 (opaque)
   /// </summary>
   public float opacity
   {
      get { return _opacity; }
      set { SetOpacity(value); }
   }

   public Vector3 scale
    {
        get {  return _scale; }
        set { SetScale(value); }
    }

   /// <summary>
   /// Returns the combined scale of the image and its scale in relation to its original size
   /// </summary>
   public float width { get {  return 1.0f * scale.x * _size.x; } }
   public float height { get { return 1.0f * scale.y * _size.y; } }

   public DataLoader loader = null;        // optional and only useful for loading
   public Camera camera;                    // camera viewing the image (defaults to the main camera)
   private void Awake()
   {
      if (camera == null)
         camera = Camera.main;
      // The default viewport is the whole camera pixel area, fixed at Awake and not updated when
      // the screen resizes.
      _viewport = new Rect(0, 0, camera.pixelWidth, camera.pixelHeight);
   }

   // Use this for initialization
   void Start ()
   {
   }

   // Update is called once per frame
   void Update ()
   {
      // Track image aspect ratio based on layers as they come in
      foreach (var layer in layers)
      {
         // Covers layers whose size became known only after an asynchronous load finished.
         if (layer != null && layer.contentWidth != 0 && layer.contentHeight != 0 && layer.gameObject.transform.parent != transform)
            UpdateLayer(layer);
      }

      UpdateLOD();
   }
   
   /// <summary>
   /// Adds a new empty layer to the image. If no size is given, the loader must be used to get the image size.
   /// </summary>
   /// <param name="sourceWidth">The total width of the layer</param>
   /// <param name="sourceHeight">The total height of the layer</param>
   /// <param name="LOD">The lod of the layer</param>
   /// <param name="tileWidth">The width of a given tile</param>
   /// <param name="tileHeight">The height of a given tile</param>
   /// <returns></returns>
   public SmartImageLayer AddLayer(int sourceWidth, int sourceHeight, int LOD = 0, int tileWidth = 0, 
       int tileHeight = 0)
   {
      var newLayer= new SmartImageLayer(sourceWidth, sourceHeight, LOD, tileWidth, tileHeight);
      SetLayer(newLayer);
      return newLayer;
   }

   public void SetLayer(SmartImageLayer layer)
   {
      if (layer == null)
         return;
      RemoveLayer(layer.LOD, true);
      layers[layer.LOD] = layer;
      if (layer != null && layer.contentWidth != 0 && layer.contentHeight != 0)
      {
         UpdateLayer(layer);
      }
   }

   private void UpdateLayer(SmartImageLayer layer)
   {
      layer.gameObject.transform.SetParent(this.gameObject.transform, false);
      // Higher LODs sit closer to the camera along -z, so a more detailed layer draws over the
      // coarser ones beneath it.
      layer.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, -layer.LOD * LAYER_SEPARATION);
      // Track image aspect ratio based on layers as they come in
      if (this.aspect == 0)
      {
         // Size is normalized so the longer side is 1: 2000x1000 gives aspect 2 and size (1, 0.5).
         aspect = 1.0f* layer.contentWidth / layer.contentHeight; 
         if (aspect > 1.0f)
            size = new Vector3(1.0f, 1.0f / aspect);
         else
            size = new Vector3(aspect, 1.0f);
         // Once the aspect is known the image is refitted to the viewport; with no viewport the
         // normalized size stays.
         if (viewport.height > 0)
         {
            if (viewport.width > 0 && keepInViewport)
            {
                SetViewport(viewport);
            }
         }
      }
   }

   public SmartImageLayer GetLayer (int lod)
   {
      return layers[lod];
   }

   public void RemoveLayer(int lod, bool destroyTextures = true)
   {
      var layer = layers[lod];
      if (layer != null)
      {
         layer.Unload(destroyTextures);
         Destroy(layer.gameObject);
      }
      layers[lod] = null;
      // When the last layer goes, aspect returns to 0 so the next layer added sets a new size.
      bool empty = true;
      for (int i = 0; i < MAXLOD && empty; i++)
         if (layers[i] != null)
         {
            empty = false;
         }
      if (empty)               // if the image is empty, reset the aspect ratio
      {
         this.size = new Vector3(0, 0, 0);
         this.aspect = 0;
      }
   }
   /// <summary>
   /// Removes all LODs
   /// </summary>
   /// <param name="destroyTextures">Whether to also destroy all loaded textures</param>
   public void Clear(bool destroyTextures=true)
   {
      for (int lod = 0; lod <MAXLOD; lod++)
      {
         if (layers[lod] != null)
         {
            RemoveLayer(lod, destroyTextures);
         }
      }

   }

   private void SetViewport(Rect screenViewport)
   {
      Camera cam = camera;
      if (cam == null) cam = Camera.main;

      this._viewport = screenViewport;

      // The depth passed is the distance from camera to image plane, which ScreenToWorldPoint
      // needs for a perspective camera.
      var wBL = cam.ScreenToWorldPoint(new Vector3(_viewport.xMin, _viewport.yMin, this.gameObject.transform.position.z - cam.gameObject.transform.position.z));
      var wTR = cam.ScreenToWorldPoint(new Vector3(_viewport.xMax, _viewport.yMax, this.gameObject.transform.position.z - cam.gameObject.transform.position.z));
      var wC = cam.ScreenToWorldPoint(new Vector3(_viewport.center.x, _viewport.center.y, this.gameObject.transform.position.z - cam.gameObject.transform.position.z));
      var wW = wTR.x - wBL.x;         // world width
      var wH = wTR.y - wBL.y;         // world height

      if (size.y > 0 && wH > 0)
      {
         var wA = wW / wH;              // aspect ratios
         var fA = size.x / size.y;

         // Fits the image inside the viewport: a 2:1 image in a 1:1 viewport of world width 4 gets
         // size (4, 2).
         if (fA > wA)
            size = new Vector2(wW, wW / fA);
         else
            size = new Vector2(wH * fA, wH);

         // Centers the image on the viewport and resets rotation.
         transform.SetPositionAndRotation(wC, Quaternion.identity);
      }
   }


   /// <summary>
   /// Resets the scale to 100% and the center to 0,0
   /// </summary>
   public void Reset()
   {
      this.scale = new Vector2(1, 1);          // reset the zoom level
      transform.localPosition = new Vector3(0, 0, 0); // reset the translation to 0,0,0
   }


   /// <summary>
   /// Move the image by a screen space amount. The result is fixed locally so that the image
   /// fits in the viewport
   /// <param name="delta">The screen space distance to move the image by</param>
   /// </summary>
   public void Pan (Vector3 delta, bool fixPosition=true)
   {
      // Screen deltas are converted by differencing two projected points, so pan distance stays
      // tied to pixels at any depth.
      this.transform.Translate(camera.ScreenToWorldPoint(new Vector3(delta.x, delta.y, this.transform.position.z - camera.transform.position.z)) 
         - camera.ScreenToWorldPoint(new Vector3(0, 0, this.transform.position.z - camera.transform.position.z)));
      if (fixPosition)
         FixPositionLocally();
   }

   /// <summary>
   /// Zoom the image at its current position by a multiplier first and then
   /// fix its position locally to fit within its viewport automatically
   /// </summary>
   /// <param name="multiplier">The increase in scale</param>
   /// <param name="fixPosition">Whether to fit the image in its viewport</param>
   public void ZoomBy (float multiplier, bool fixPosition=true)
   {
      this.scale = this.scale * multiplier;
      if (fixPosition)
         FixPositionLocally();
   }

   /// <summary>
   /// Zoom the image by a multiplier around a screen space point, fixing its position locally
   /// only if it, as a result, falls within the screen viewport
   /// </summary>
   /// <param name="multiplier">A multiplier to increase scale</param>
   /// <param name="screenCenter">Screen space center</param>
   /// <param name="fixPosition">Fix the position locally to ensure it falls within the viewport</param>
   public void ZoomBy (float multiplier, Vector2 screenCenter, bool fixPosition=true)
   {
      // Zoom the object around a center point first
      var prevScale = scale;
      ZoomBy(multiplier, false);
      // The multiplier is recomputed because the zoom limits can clamp the scale, and the position
      // must move by the ratio actually applied.
      multiplier = scale.x / prevScale.x;
      var diffCenter = (Vector3)camera.ScreenToWorldPoint(
            new Vector3(screenCenter.x, screenCenter.y, transform.position.z - camera.transform.position.z));
      // Scaling the offset from the zoom point keeps that world point under the same screen point:
      // offset 2 at zoom 1.5 becomes 3.
      Vector3 newObjCenter = transform.position - diffCenter;
      newObjCenter *= multiplier;
      this.gameObject.transform.position = diffCenter + newObjCenter;
      // If necessary, fix the object's position locally to ensure that it falls within the screen
      if (fixPosition)
         FixPositionLocally();
   }

   /// <summary>
   /// Adjusts position locally so that the image is within its viewport.
   /// If the image is larger than its viewport, it panns around within the viewport.
   /// If the image is smaller than its viewport, it is kept centered within its viewport.
   /// </summary>
   public void FixPositionLocally()
   {
      if (this.keepInViewport)
      this.transform.Translate((Vector3)FixPosition());
   }
   //---------------------------------------------------
   // A static version of FixPositionLocally in 2D space using UnityEngine.Rect structures.
    // Returns how much the transform would need to be shifted so that the rectangle fits in the 
    // viewport.
    public static Vector3 FitInViewport(UnityEngine.Rect screenRectangle, UnityEngine.Rect viewport, 
        Transform transform, Camera camera)
    {
        float cx = screenRectangle.center.x;
        float cy = screenRectangle.center.y;
        // If the image is wider than the screen, pan it around within bounds
      if (screenRectangle.width > viewport.width)
      {
         // Only one edge is corrected: if the left edge has moved inside the viewport it is pulled
         // back, else the right edge.
         if (screenRectangle.xMin > viewport.xMin)
            cx -= screenRectangle.xMin - viewport.xMin;
         else if (screenRectangle.xMax < viewport.xMax)
            cx -= screenRectangle.xMax - viewport.xMax;
      }
      // Otherwise the image is smaller than the screen, so keep it centered
      else {
         // An image no larger than the viewport on an axis is always centered on that axis.
         cx = viewport.center.x;
      }

      if (screenRectangle.height > viewport.height)
      {
         if (screenRectangle.yMin > viewport.yMin)
            cy -= screenRectangle.yMin - viewport.yMin;
         else if (screenRectangle.yMax < viewport.yMax)
            cy -= screenRectangle.yMax - viewport.yMax;
      }
      else
      {
         cy = viewport.center.y;
      }

      // Returns a world-space shift relative to the current position, not a target position.
      return camera.ScreenToWorldPoint(new Vector3(cx, cy, 
         transform.position.z - camera.transform.position.z)) - transform.position;
   }

   /// <summary>
   ///  Adjusts position so that the image's maximum size fits within its viewport
   ///    e.g. {wild pan|zoom occurs} -> get back to where you should be
   /// </summary>
   /// <returns>Return the transform movement peformed on the image to keep it within bounds</returns>
   public Vector2 FixPosition ()
   {
      return FitInViewport(ScreenRect(), viewport, transform, camera);
   }

   //-------------------------------------------
   //-------------------------------------------



   // sets the size of the box on screen (size refers to the longest dimension)
   private void SetSize(Vector3 s)
   {
      _size = s;                    // scale box so longest dimension == size
      UpdateActualLocalScale();                // transform the image to scale while LOD handles quality of image
   }
   private void SetScale(Vector3 s)
   {
      // Each axis is clamped to the definition's zoom range; z stays 1. Without a definition scale
      // is unbounded.
      if (definition != null)
      s = new Vector3(
         Mathf.Clamp(s.x, definition.zoom.min, definition.zoom.max),
         Mathf.Clamp(s.y, definition.zoom.min, definition.zoom.max),
         1);
      _scale = s;
      UpdateActualLocalScale();
   }

   private void SetOpacity (float value)
   {
      _opacity = value;
      foreach (var layer in layers)
      {
         if (layer != null)
         {
            layer.SetTransparent(true, value);
         }
      }
   }

   /// <summary>
   /// Updates the transform of the image's parent game object to adjust for zoom level
   /// based on the actual scales of each tile
   /// </summary>
   void UpdateActualLocalScale()
   {
      // The transform carries both the fitted size and the zoom, so tile geometry stays in a unit
      // square.
      gameObject.transform.localScale = new Vector3(size.x * scale.x, size.y * scale.y, gameObject.transform.localScale.z);
   }
   private void UpdateLOD()
   {
      if (size.x!=0 && size.y !=0)
      {
         var ss = ScreenSize();
         var SA = ss.x * ss.y;        // size area

         // Cutoff = highest resolution layer (evaluating from lowest to height resolution) that
         //   fits in the screen area where pixels are at least as big as the screen pixels, but
         //   where the next lower resolution iteration of that layer would be bigger
         int cutoff = -1;
         // Layers are visited from LOD 0 upward; the first one with more pixels than the image
         // covers on screen is the last shown.
         foreach (var layer in layers)
         {
            if (layer != null)
            {
               cutoff = layer.LOD;
               // E.g. a 500x500 on-screen area is 250000 pixels: a 1024x1024 layer exceeds it, so
               // LODs above it are hidden.
               if (layer.contentWidth * layer.contentHeight > SA)
               {
                  // previous layer == cutoff
                  break;
               }
            }
         }
         // turn off all layers > cutoff to save memory
         for (int i = 0; i < MAXLOD; i ++)
         {
            // All layers up to the cutoff stay active; lower ones still draw underneath.
            layers[i]?.gameObject?.SetActive(i <= cutoff);
         }
      }
   }

   /// <summary>
   /// Returns the approximate size in screen space of the current level of detail
   /// </summary>
   /// <returns></returns>
   private Vector2 ScreenSize()
   {
      var r = ScreenRect();
      return new Vector2(r.width, r.height);      
   }
        
   public Rect ScreenRect()
   {
      // Evaluate the world coordinate extents into screen space
      Vector3 bl = transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0.0f)); // world bottom-left
      // A unit quad centered on the origin maps to the image extents through the transform.
      Vector3 tr = transform.TransformPoint(new Vector3(0.5f, 0.5f, 0.0f));  // world top-right
      bl = camera.WorldToScreenPoint(bl);                        // world -> screen bottom-left
      tr = camera.WorldToScreenPoint(tr);                        // world -> screen top-right
      return new Rect(bl.x, bl.y, tr.x - bl.x, tr.y - bl.y);
   }

   /// <summary>
   /// Loads the layer of a given level of detail described in the image definition
   /// </summary>
   /// <param name="lod"></param>
   public void LoadLOD (int lod)
   {

      if (this.definition != null)
      {
         foreach (var lodDef in this.definition.layers)
         {
            if (lodDef.lod == lod)
            {
               // Tiles for a layer live in a subfolder named by its LOD number under the XML
               // file's folder.
               SetLayer(SmartImageLayer.FromDefinition(lodDef, Path.Combine(path, lodDef.lod.ToString()),
                   loader));
               return;
            }
         }
      }
   }
   public void UnloadLOD(int lod)
   {
      RemoveLayer(lod);
   }

   /// <summary>
   /// Loads the image definition from an xml file together with the requested LODs
   /// </summary>
   /// <param name="xmlPath">The xml definition file path</param>
   /// <param name="lods">A list of LODs to load (null == load only 1)</param>
   public void FromXml(string xmlPath, int[] lods = null)
   {
      // A null list loads only LOD 0, the default value of a one-element int array.
      if (lods == null)
         lods = new int[1];
      var l = new List<int>(lods);
      definition = SmartImageDefinition.FromXml(xmlPath);
      path = Path.GetDirectoryName(xmlPath);
      if (definition != null)
      {
         foreach (var lod in definition.layers)
         {
            if (l.Contains(lod.lod))
            {
               SetLayer( SmartImageLayer.FromDefinition(lod, Path.Combine(path, lod.lod.ToString()), loader));
            }
         }
      }
   }

   public void FromFile(string imageFile)
   {
      // Always placed at LOD 0, replacing whatever layer is there.
      var layer = SmartImageLayer.FromFile(imageFile, 0, loader);
      SetLayer(layer);
   }
}

}
