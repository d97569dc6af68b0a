/*
 * Draws a textured navigation cube in the UI that mirrors the main camera's orientation relative
 * to the ENU reference at the camera's position, and turns the camera when a face, edge or corner
 * of the cube is clicked. Each Update recomputes _rotation from the camera's HPTransform. When the
 * rotation changes, the graphic is marked dirty, and OnPopulateMesh rebuilds both the visible
 * faces and the clickable points. Update then stores the index of the clickable point nearest the
 * pointer in _targetPoint, and OnPointerDown turns that point into a target rotation.
 * AnimateCamera does not move the camera itself; it publishes each interpolated step through
 * INavCube.OnUniverseRotation.
 */
using Esri.GameEngine.View;
using Esri.HPFramework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NavCube : MaskableGraphic, IPointerDownHandler, INavCube
{
    /// <summary>
    /// One entry per face, in the same order as the quads in Vertices. Only each normal is read, to
    /// decide whether that face is drawn.
    /// </summary>
    private static readonly Plane[] Planes;
    private static readonly Vector3[] Vertices;
    private static readonly Vector2[] UVs;

    [field: SerializeField] public RectTransform Transform { get; private set; }
    [field: SerializeField] public float Size { get; private set; } = 25f;
    [field: SerializeField] public Texture Texture { get; private set; }
    [field: SerializeField] public Transform TargetIndicator { get; private set; }
    [field: SerializeField] public float TargetRadius { get; private set; } = 1f;

    [Inject] public readonly IMainCamera MainCamera;
    [Inject] public readonly IPointerManager PointerManager;

    private Quaternion _enuRef = Quaternion.identity;
    private Quaternion _rotation = Quaternion.identity;
    private HPTransform _cameraTransform;
    private readonly List<Vector3> ClickableVertices = new List<Vector3>();
    private readonly HashSet<Vector2> ClickableVerticesTransformed = new();

    private HPTransform CameraTransform
    {
        get
        {
            if (_cameraTransform == null)
            {
                MainCamera?.Camera.TryGetComponent(out _cameraTransform);
            }
            return _cameraTransform;
        }
    }

    public override Texture mainTexture => Texture;

    private const float CameraAnimSpeed = 2.2f;

    static NavCube()
    {
        Planes = new Plane[]
        {
            new Plane(Vector3.back, 1f),
            new Plane(Vector3.up, 1f),
            new Plane(Vector3.right, 1f),
            new Plane(Vector3.left, 1f),
            new Plane(Vector3.forward, 1f),
            new Plane(Vector3.down, 1f)
        };

        // Four corners per face, in Planes order. Within each quad, entries 0 and 1 are diagonal
        // corners, and the triangles and clickable midpoints rely on that.
        Vertices = new Vector3[]
        {
            new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0),
            new Vector3(0, 1, 0), new Vector3(1, 1, 1), new Vector3(1, 1, 0), new Vector3(0, 1, 1),
            new Vector3(1, 0, 0), new Vector3(1, 1, 1), new Vector3(1, 0, 1), new Vector3(1, 1, 0),
            new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(0, 0, 0), new Vector3(0, 1, 1),
            new Vector3(1, 0, 1), new Vector3(0, 1, 1), new Vector3(0, 0, 1), new Vector3(1, 1, 1),
            new Vector3(0, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1), new Vector3(1, 0, 0)
        };

        for (var i = 0; i < Vertices.Length; i++)
        {
            // Maps [0,1] to [-1,1] so the cube is centred on the origin; for example, (1,1,0)
            // becomes (1,1,-1).
            Vertices[i] = Vertices[i] * 2 - new Vector3(1, 1, 1);
        }

        UVs = new Vector2[Vertices.Length];

        // Assigns one cell of a 4-by-3 texture atlas to the quad starting at i, in the same corner
        // order as Vertices. SetUv(1,2,4) gives (0.25,0.667), (0.5,1), (0.5,0.667) and (0.25,1).
        void SetUv(float x, float y, int i)
        {
            UVs[i] = new Vector2(x / 4f, y / 3f);
            UVs[i + 1] = new Vector2((x + 1f) / 4f, (y + 1f) / 3f);
            UVs[i + 2] = new Vector2((x + 1f) / 4f, y / 3f);
            UVs[i + 3] = new Vector2(x / 4f, (y + 1f) / 3f);
        }

        SetUv(1f, 1f, 0);
        SetUv(1f, 2f, 4);
        SetUv(2f, 1f, 8);
        SetUv(0f, 1f, 12);
        SetUv(3f, 1f, 16);
        SetUv(1f, 0f, 20);
    }

    protected override void Awake()
    {
        base.Awake();

        PointerManager?.AddHandler(PointerPriority.NavCube, this);

        SetVerticesDirty();
        SetMaterialDirty();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        PointerManager?.RemoveHandler(PointerPriority.NavCube, this);
    }

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        // Clickable points are rebuilt together with the mesh, so they only describe faces that
        // are currently drawn.
        ClickableVertices.Clear();
        ClickableVerticesTransformed.Clear();

        mesh.Clear();
        int vi = 0;
        for (var i = 0; i < Planes.Length; i++)
        {
            var n = Planes[i].normal;
            // Faces whose rotated normal has a positive z are treated as facing away. They are
            // neither drawn nor made clickable.
            if ((_rotation * n).z > 0)
            {
                // vi still advances past the skipped face's four vertices, so later faces read
                // their own Vertices and UVs.
                vi += 4;
                continue;
            }

            var j = mesh.currentVertCount;
            // The two triangles share the diagonal between quad corners 0 and 1: (0,1,2) and
            // (3,0,1).
            mesh.AddTriangle(j, j + 1, j + 2);
            mesh.AddTriangle(j + 3, j, j + 1);
            var vertices = ObjectPool.AcquireList<Vector3>();
            var transformedVertices = ObjectPool.AcquireList<Vector3>();
            for (var k = 0; k < 4; ++k)
            {
                var vtx = Vertices[vi];
                // Scaled by Size, so with the default of 25 the cube spans -25 to 25 local units
                // on each axis.
                var transformedVertex = _rotation * vtx * Size;
                vertices.Add(vtx);
                transformedVertices.Add(transformedVertex);

                AddClickablePoint(transformedVertex, vtx);

                mesh.AddVert(new UIVertex { position = transformedVertex, uv0 = UVs[vi], color = color });
                vi += 1;
            }

            // Pair (0,1) gives the face centre and the other four pairs give edge midpoints.
            // Together with the corners, that is up to nine targets per face.
            AddClickablePoint(vertices, transformedVertices, 0, 1);
            AddClickablePoint(vertices, transformedVertices, 0, 2);
            AddClickablePoint(vertices, transformedVertices, 0, 3);
            AddClickablePoint(vertices, transformedVertices, 1, 2);
            AddClickablePoint(vertices, transformedVertices, 1, 3);

            ObjectPool.Release(vertices);
            ObjectPool.Release(transformedVertices);
        }
    }

    private void AddClickablePoint(List<Vector3> vertices, List<Vector3> transformedVertices, int a, int b)
    {
        var originalPoint = (vertices[a] + vertices[b]) * 0.5f;
        var transformedPoint = (transformedVertices[a] + transformedVertices[b]) * 0.5f;
        AddClickablePoint(transformedPoint, originalPoint);
    }

    private void AddClickablePoint(Vector3 transformed, Vector3 original)
    {
        // The set holds Vector2, so z is dropped, and points that land on the same 2D spot, such
        // as a corner shared by two visible faces, are kept once. The cube-space original is
        // appended only in that case, so both collections grow together.
        if (ClickableVerticesTransformed.Add(transformed))
        {
            ClickableVertices.Add(original);
        }
    }

    protected virtual void Update()
    {
        if (CameraTransform == null)
        {
            return;
        }

        AlignNavCubeToCamera();
        UpdatePointerTarget(Input.mousePosition);
    }

    private void AlignNavCubeToCamera()
    {
        var cameraTransform = CameraTransform;
        _enuRef = (Quaternion)HPMath.GetRotation(GisExtensions.ArcGISMapComponent.View.GetENUReference(cameraTransform.UniversePosition));
        // The camera rotation expressed in the ENU frame, then inverted, so the cube turns
        // opposite to the camera.
        var rotation = Quaternion.Inverse(Quaternion.Inverse(_enuRef) * (Quaternion)cameraTransform.UniverseRotation);

        // Only a changed rotation dirties the graphic, so a still camera does not trigger a mesh
        // rebuild every frame.
        if (_rotation != rotation)
        {
            _rotation = rotation;

            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    private void UpdatePointerTarget(Vector2 pointerPosition)
    {
        _targetPoint = GetTargetPoint(pointerPosition, out var transformedTarget);

        if (_targetPoint >= 0)
        {
            TargetIndicator.gameObject.SetActive(true);
            TargetIndicator.localPosition = (Vector3)transformedTarget;
        }
        else
        {
            TargetIndicator.gameObject.SetActive(false);
        }
    }

    private int GetTargetPoint(Vector2 pointerPosition, out Vector2 transformedTarget)
    {
        transformedTarget = default;

        // Moves the pointer into the cube's local space, where the clickable points are stored.
        pointerPosition = Transform.InverseTransformPoint(pointerPosition);

        int minIndex = -1;
        // Starting from the squared radius means only points closer than TargetRadius can win; if
        // none is that close, -1 is returned. For example, with radius 1, a point 0.6 away (0.36 <
        // 1) is chosen unless a nearer one follows.
        float minDistance = TargetRadius * TargetRadius;

        int i = 0;
        foreach (var point in ClickableVerticesTransformed)
        {
            var sqrDistance = (pointerPosition - point).sqrMagnitude;

            if (minDistance > sqrDistance)
            {
                minDistance = sqrDistance;
                minIndex = i;
                transformedTarget = point;
            }

            i++;
        }

        return minIndex;
    }

    private Coroutine _cameraAnimationCo;
    private int _targetPoint;

    void IPointerDownHandler.OnPointerDown(PointerEventData pointer)
    {
        if (_targetPoint < 0)
        {
            return;
        }

        if (pointer.button == PointerEventData.InputButton.Left)
        {
            // _targetPoint comes from the last Update. The negated cube-space point, which points
            // from the clicked spot toward the cube centre, is turned into a rotation.
            var rotation = MathUtilities.SafeLookRotation(-ClickableVertices[_targetPoint]);
            // Multiplying by _enuRef converts the ENU-relative rotation into a universe rotation.
            BeginTurningCamera(_enuRef * rotation);
            pointer.Use();
        }
    }

    private void BeginTurningCamera(Quaternion target)
    {
        // A new click replaces any running animation, and the new one starts from the camera's
        // rotation at that moment.
        if (_cameraAnimationCo != null)
        {
            StopCoroutine(_cameraAnimationCo);
        }

        _cameraAnimationCo = StartCoroutine(AnimateCamera(target));
    }

    private IEnumerator AnimateCamera(Quaternion target)
    {
        var transform = CameraTransform;

        if (transform == null)
        {
            yield break;
        }

        var start = transform.UniverseRotation;
        var t = 0f;

        while (true)
        {
            // At a speed of 2.2, t reaches 1 after about 0.45 s of game time (1 / 2.2), whatever
            // the frame rate.
            t += Time.deltaTime * CameraAnimSpeed;

            if (t >= 1f)
            {
                break;
            }

            INavCube.OnUniverseRotation.Invoke(Quaternion.Slerp(start, target, t));

            yield return null;
        }

        // The exact target is sent last because the loop exits before reaching it.
        INavCube.OnUniverseRotation.Invoke(target);
        _cameraAnimationCo = null;
    }
}
