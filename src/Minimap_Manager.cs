/*
 * Draws a scrolling minimap from two 5000x5000 render textures filled by compute shaders. One
 * texture accumulates visited rooms, drawn solid, plus their unvisited neighbours drawn faint; the
 * other is redrawn every frame with the zone circle. GenerateMinimap fixes the pixel scale
 * (tileSize) and centring offset that every later conversion uses to turn grid coordinates, taken
 * relative to the bounding box minimum, into texture pixels. VisitCell marks rooms, and Update
 * slides the visited-map image so the player's pixel stays under the cursor while the cursor turns
 * with the player model. The ViewMap action switches to a fixed overview, either while held or
 * toggled by a press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using System.Collections.Generic;
using System.Security;

public class Minimap_Manager : MonoBehaviour
{

    /// <summary>
    /// Pixel border kept on every side of the texture before the dungeon is scaled into it; cast to
    /// int where used.
    /// </summary>
    private const float MINIMAP_MARGIN = 20f;
    /// <summary>
    /// World units per grid tile; world x and z are divided by this to get grid coordinates.
    /// </summary>
    private const float WORLD_TILE_SIZE = 15f;

    private Dungeon_Map map;
    /// <summary>
    /// Texture size used by the position maths; set to 5000x5000 in GenerateMinimap, matching the
    /// literal 5000 used when the render textures are created.
    /// </summary>
    private Vector2Int texSize;

    [SerializeField] private RawImage visitMap;
    [SerializeField] private RawImage zoneMap;
    /// <summary>
    /// Applied as the visited map's local scale each frame while the following view is active.
    /// </summary>
    [SerializeField, Range(0, 2)] float zoom = 1;

    [SerializeField] private ComputeShader visitedMapShader;
    private RenderTexture visitedMapRT;

    private int kernel;
    /// <summary>
    /// Rooms already drawn at full opacity. VisitCell uses it to draw a room only once, and
    /// UpdateVisitedCell uses it to leave drawn rooms out of the faint neighbour pass.
    /// </summary>
    private HashSet<Dungeon_Cell> visitedCells = new HashSet<Dungeon_Cell>();


    [SerializeField] private ComputeShader zoneShader;
    private RenderTexture zoneRT;
    private int zoneKernel;

    [SerializeField] private Transform cursor;
    private Transform playerModel;
    /// <summary>
    /// Pixel shift that centres the dungeon in the texture; added after scaling grid coordinates by
    /// tileSize.
    /// </summary>
    private Vector2Int offset = Vector2Int.zero;
    /// <summary>
    /// Whole pixels per grid tile, computed in GenerateMinimap.
    /// </summary>
    private int tileSize;

    /// <summary>
    /// True while Update repositions and scales the map to follow the player. It is cleared while
    /// the overview is shown, so the layout set by OpenMap or OpenMapConstant stays.
    /// </summary>
    private bool isUpdating = true;
    private Zone_Manager zone;

    private Room_Instanciate roomInstanciate;

    // VIEW MAP
    private InputAction openMap;
    /// <summary>
    /// Set by a press toggle; the overview stays open until the next press.
    /// </summary>
    private bool isMapOpen = false;
    /// <summary>
    /// Set while the hold interaction keeps the overview open; the cancel event clears it.
    /// </summary>
    private bool isHoldingMap = false;




    private void Awake()
    {
        map = Dungeon_Bootstrap.GetInstance().GetDungeonContext().currentMap;

        playerModel = transform.Find("Player_Model").GetComponent<Transform>();

        // Plain assignment replaces any delegate already set, so the generator resets only the
        // most recently awakened minimap.
        FindAnyObjectByType<Map_Generator>().minimapDelegate = new Map_Generator.ResetMinimap(ResetMinimap);

        roomInstanciate = FindAnyObjectByType<Room_Instanciate>();

        openMap = InputSystem.actions.FindAction("ViewMap");
        openMap.Enable();
        openMap.performed += OnOpenMap;
        openMap.canceled += OnCloseMap;

        // GenerateMinimap runs first so tileSize and offset exist, and both render textures are
        // created here before the first Update draws the zone.
        GenerateMinimap();
        GenerateVisitedMap();
        GenerateZoneMap();
    }

    // A destroyed minimap (the player of an earlier generation) stops answering ViewMap and frees
    // its render textures.
    private void OnDestroy()
    {
        openMap.performed -= OnOpenMap;
        openMap.canceled -= OnCloseMap;
        visitedMapRT.Release();
        zoneRT.Release();
    }

    public void GenerateMinimap()
    {
        // Initialize the texture size
        texSize = new Vector2Int(5000, 5000);

        //Get Dungeon Dimensions
        Dungeon_Bounding_Box BB = Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox;
        Vector2Int dim = new Vector2Int((int)Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox.gridWidth, (int)Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox.gridHeight);

        // Calculate the size of the texture per tile
        Vector2Int availableSize = new Vector2Int(texSize.x - (int)MINIMAP_MARGIN * 2, texSize.y - (int)MINIMAP_MARGIN * 2);
        // Integer division happens before Mathf.Min, so this is the largest whole tile size that
        // fits both axes. For example, a 40x20 grid gives min(4960/40, 4960/20) = min(124, 248) =
        // 124. A zero grid dimension throws DivideByZeroException.
        tileSize = Mathf.FloorToInt(Mathf.Min(availableSize.x / dim.x, availableSize.y / dim.y));

        Vector2Int usedSize = new Vector2Int(dim.x * tileSize, dim.y * tileSize);

        // Calculate offset to center dungeon in the texture
        offset = (texSize - usedSize) / 2;
    }

    public void GenerateVisitedMap()
    {

        visitedMapRT = new RenderTexture(5000, 5000, 0, RenderTextureFormat.ARGB32);
        visitedMapRT.enableRandomWrite = true;
        visitedMapRT.Create();



        kernel = visitedMapShader.FindKernel("CSMain");

        // Clears the whole texture to transparent by running the rectangle kernel over the full
        // area with no border, so only rooms drawn later by UpdateVisitedCell show.
        Color clear = new Color(0f, 0f, 0f, 0f);
        visitedMapShader.SetTexture(kernel, "Result", visitedMapRT);
        visitedMapShader.SetInt("startX", 0);
        visitedMapShader.SetInt("startY", 0);
        visitedMapShader.SetInt("sizeX", 5000);
        visitedMapShader.SetInt("sizeY", 5000);
        visitedMapShader.SetInt("borderSize", 0);
        visitedMapShader.SetVector("fillColor", clear);
        visitedMapShader.SetVector("borderColor", clear);
        visitedMapShader.Dispatch(kernel, 5001, 5001, 1);


        visitMap.texture = visitedMapRT;
    }

    private void GenerateZoneMap()
    {
        zoneRT = new RenderTexture(5000, 5000, 0, RenderTextureFormat.ARGB32);
        zoneRT.enableRandomWrite = true;
        zoneRT.Create();

        zoneKernel = zoneShader.FindKernel("CSMain");

        zoneMap.texture = zoneRT;

    }

    private void Update()
    {
        Dungeon_Bounding_Box BB = Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox;

        if (isUpdating)
        {
            // Update player position on the minimap
            if (!zone)
            {
                zone = FindAnyObjectByType<Zone_Manager>();
            }

            Vector2 playerGridPos;
            // World position to fractional grid coordinates, using x and z as the map's horizontal
            // axes.
            playerGridPos.x = transform.position.x / WORLD_TILE_SIZE;
            playerGridPos.y = transform.position.z / WORLD_TILE_SIZE;

            Vector2 normalized;
            // Relative to the bounding box minimum, like cell origins; the extra 0.5 moves the
            // point to the middle of the tile.
            normalized.x = playerGridPos.x - BB.xBounds.min + 0.5f;
            normalized.y = playerGridPos.y - BB.yBounds.min + 0.5f;


            // Same pixel space the cells are drawn in. Grid (10, 20) with a zero minimum, tileSize
            // 124 and offset (20, 1260) gives (10.5*124+20, 20.5*124+1260) = (1322, 3802).
            Vector2 tilePixelPos = (normalized * tileSize) + offset;

            RectTransform rectVisited = visitMap.GetComponent<RectTransform>();

            // Converts texture pixels to the image's UI units: a 500-unit image over 5000 pixels
            // gives 0.1, so the pixel above becomes a move of (132.2, 380.2).
            Vector2 scale = rectVisited.sizeDelta / new Vector2(texSize.x, texSize.y);

            Vector2 move = tilePixelPos * scale;

            // Shifts the image by minus the player's pixel, measured from half its size, so the
            // map slides under the cursor; the cursor itself is only rotated, never moved.
            rectVisited.anchoredPosition = (rectVisited.sizeDelta / 2f) - move;
            rectVisited.localScale = Vector3.one * zoom;

            RectTransform rectZone = zoneMap.GetComponent<RectTransform>();

            // Yaw is negated so the arrow turns on screen the same way the model turns when seen
            // from above.
            cursor.localRotation = Quaternion.Euler(0, 0, -playerModel.eulerAngles.y);
        }

        // Runs whether or not the overview is open, so the zone circle keeps updating in both
        // views.
        UpdateZone(BB);

    }

    private void UpdateZone(Dungeon_Bounding_Box BB)
    {
        Vector3 center = zone.GetCenter();

        // Same conversion as the player's position, but with no half-tile shift added.
        Vector2 gridPos = new Vector2(center.x, center.z) / WORLD_TILE_SIZE;

        Vector2 shiftedPos = (gridPos - new Vector2(BB.xBounds.min, BB.yBounds.min)) * tileSize + offset;

        // World radius to pixels: a radius of 150 is 10 tiles, which is 1240 pixels at tileSize
        // 124.
        float radius = (zone.GetRadius() / WORLD_TILE_SIZE) * tileSize;


        // The whole zone texture is redrawn every frame from these parameters.
        zoneShader.SetTexture(zoneKernel, "Result", zoneRT);
        zoneShader.SetInt("texWidth", 5000);
        zoneShader.SetInt("texHeight", 5000);
        zoneShader.SetFloat("centerX", shiftedPos.x);
        zoneShader.SetFloat("centerY", shiftedPos.y);
        zoneShader.SetFloat("radius", radius);
        zoneShader.SetFloat("borderThickness", 5f);
        zoneShader.SetVector("borderColor", new Vector4(0f, 0f, 0f, 1f));
        zoneShader.SetVector("fillColor", new Vector4(0.81f, 0.81f, 0.81f, 0.8f));

        zoneShader.Dispatch(zoneKernel, 5000 / 8 + 1, 5000 / 8 + 1, 1);
    }


    private void UpdateVisitedCell(Dungeon_Cell cell)
    {
        Dungeon_Bounding_Box BB = Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox;

        Vector2Int pos = cell.originPosition;
        Vector2Int normalized = new Vector2Int(pos.x - (int)BB.xBounds.min, pos.y - (int)BB.yBounds.min);
        // The rectangle starts at the tile corner, with no half-tile shift, and spans footprint
        // times tileSize pixels.
        Vector2Int startPixel = new Vector2Int(normalized.x * tileSize, normalized.y * tileSize) + offset;
        Vector2Int sizePixel = new Vector2Int(cell.footprint.x * tileSize, cell.footprint.y * tileSize);

        // Pixels reserved for the border on each side. The size sent to the shader is reduced by
        // twice this, so a 248-pixel span becomes 218.
        int borderSize = 15;

        Color fillColor;
        // Opaque colours for the visited room; the neighbour pass reuses them with alpha lowered
        // to 0.35.
        ColorUtility.TryParseHtmlString("#6903a3", out fillColor);
        Color borderColor;
        ColorUtility.TryParseHtmlString("#ccff00", out borderColor);

        // TRANSPARENT VALUE
        Color transparentFillColor = fillColor;
        transparentFillColor.a = 0.35f;
        Color transparentBorderColor = borderColor;
        transparentBorderColor.a = 0.35f;

        // MIDDLE CELL
        visitedMapShader.SetTexture(kernel, "Result", visitedMapRT);
        visitedMapShader.SetInt("startX", startPixel.x);
        visitedMapShader.SetInt("startY", startPixel.y);
        visitedMapShader.SetInt("sizeX", sizePixel.x - borderSize * 2);
        visitedMapShader.SetInt("sizeY", sizePixel.y - borderSize * 2);
        visitedMapShader.SetInt("borderSize", borderSize);
        visitedMapShader.SetVector("fillColor", fillColor);
        visitedMapShader.SetVector("borderColor", borderColor);
        // One group per 8 pixels plus one, computed from the full span including borders; 248
        // pixels gives 32 groups.
        visitedMapShader.Dispatch(kernel, (sizePixel.x / 8) + 1, (sizePixel.y / 8) + 1, 1);

        // NEIGHBORS
        foreach (Dungeon_Cell neighbor in GetNeighbors(cell))
        {
            // Only draw if neighbor is not visited
            if (!visitedCells.Contains(neighbor))
            {
                Vector2Int n_pos = neighbor.originPosition;
                Vector2Int n_normalized = new Vector2Int(n_pos.x - (int)BB.xBounds.min, n_pos.y - (int)BB.yBounds.min);
                Vector2Int n_startPixel = new Vector2Int(n_normalized.x * tileSize, n_normalized.y * tileSize) + offset;
                Vector2Int n_sizePixel = new Vector2Int(neighbor.footprint.x * tileSize, neighbor.footprint.y * tileSize);

                visitedMapShader.SetTexture(kernel, "Result", visitedMapRT);
                visitedMapShader.SetInt("startX", n_startPixel.x);
                visitedMapShader.SetInt("startY", n_startPixel.y);
                visitedMapShader.SetInt("sizeX", n_sizePixel.x - borderSize * 2);
                visitedMapShader.SetInt("sizeY", n_sizePixel.y - borderSize * 2);
                visitedMapShader.SetInt("borderSize", borderSize);
                visitedMapShader.SetVector("fillColor", transparentFillColor);
                visitedMapShader.SetVector("borderColor", transparentBorderColor);
                visitedMapShader.Dispatch(kernel, (n_sizePixel.x / 8) + 1, (n_sizePixel.y / 8) + 1, 1);
            }
        }
    }

    private HashSet<Dungeon_Cell> GetNeighbors(Dungeon_Cell cell)
    {
        HashSet<Dungeon_Cell> result = new HashSet<Dungeon_Cell>();

        // Probes a straight line from the cell's origin in each direction, so only the row and
        // column through the origin are checked.
        foreach (Vector2Int dir in Grid_Direction.AllVector)
        {
            Vector2Int pos;
            pos = cell.originPosition;

            int i = 0;
            Dungeon_Cell c = null;
            do
            {
                pos += dir;

                // The first map position outside the cell's own footprint ends the walk.
                if (!cell.occupiedOffsets.Contains(pos - cell.originPosition) && map.IsCellInList(pos))
                {
                    c = map.GetCellAtPosition(pos);
                }
                else
                {
                    // Misses include tiles of the cell's own footprint, and the loop stops after
                    // five. A cell that extends five or more tiles from its origin in a direction
                    // therefore finds no neighbour that way.
                    i++;
                }

            } while (c == null && i < 5);

            if (c != null)
            {
                // The owning room is stored, and the set merges directions that reach the same
                // room.
                result.Add(c.owner);
            }
        }

        return result;
    }

    private void OnOpenMap(InputAction.CallbackContext context)
    {
        Debug.Log($"<color=red>performed déclenché, interaction : {context.interaction}</color>");
        // Hold shows the overview only while the action is held; press toggles it on and off.
        if (context.interaction is HoldInteraction)
        {
            // HOLD
            OpenMap();
        }
        else if (context.interaction is PressInteraction)
        {
            // PRESS
            OpenMapConstant();
        }
    }

    private void OnCloseMap(InputAction.CallbackContext context)
    {
        // Cancel ends a hold. Outside a hold it restores the following view only when no pressed
        // overview is open, so releasing after a toggle press leaves that overview showing.
        if (isHoldingMap)
        {
            isHoldingMap = false;
            isUpdating = true;
            cursor.gameObject.SetActive(true);
        }
        else if (!isMapOpen)
        {
            isUpdating = true;
            cursor.gameObject.SetActive(true);
        }
    }

    private void OpenMap()
    {
        isUpdating = false;
        isHoldingMap = true;


        RectTransform rect = visitMap.GetComponent<RectTransform>();
        // Set only once here; Update stops overwriting it because isUpdating is now false.
        rect.anchoredPosition = new Vector2(0, 0);
        rect.localScale = Vector3.one * 0.35f;

        cursor.gameObject.SetActive(false);
    }

    private void OpenMapConstant()
    {
        isUpdating = false;

        if (!isMapOpen)
        {
            RectTransform rect = visitMap.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(0, 0);
            rect.localScale = Vector3.one * 0.35f;

            cursor.gameObject.SetActive(false);

            isMapOpen = true;
        }

        else
        {
            // On the second press, Update takes over again on the next frame and restores position
            // and zoom.
            isUpdating = true;
            isMapOpen = false;

            cursor.gameObject.SetActive(true);
        }
    }

    public void ResetMinimap()
    {
        // Detaches both textures from the images; the render textures stay referenced by the
        // fields until OnDestroy releases them.
        visitMap.texture = null;
        zoneMap.texture = null;
    }

    public void VisitCell(Vector2Int pos)
    {
        Dungeon_Cell cell = map.GetCellAtPosition(pos);
        // The cell is marked visited on every call, but drawing happens only the first time, when
        // HashSet.Add returns true.
        cell.SetVisited(true);

        if (visitedCells.Add(cell))
        {
            UpdateVisitedCell(cell);
        }
    }
}
