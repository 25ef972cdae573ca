/*
 * Declares the value types and enums that HDRTexture and the native viewers exchange: descriptions
 * of ray-tracing acceleration structures (BLAS, TLAS, instances, edit patches), camera state and
 * keyboard input, mesh-viewer creation and rendering options, and render and sampling parameters.
 * Every enum fixes its member values explicitly, so reordering members does not change what
 * crosses the boundary. The structs use C#'s default sequential layout, so field order and type
 * decide the byte layout, and bool fields carry MarshalAs U1 so that they marshal as one byte
 * each. GpuImageSource is the minimal render-then-copy contract that HDRTexture implements.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.PIX
{
    // AsHierarchyDesc
    // BlasDesc
    // CameraDesc
    // CameraKeyboardStatus
    // InstanceDesc
    // MeshCreationOptions
    // MeshMouseFeedback
    // MeshPrimitiveSelectionResult
    // MeshRenderingOptions
    // RenderParams
    // SamplePosition
    // TlasBuildEditPatch
    // TlasDesc

    public enum AccelerationStructureColoring : int
    {
        None = 0,
        PerInstance = 1,
        PerBLAS = 2,
        PerGeometry = 3,
    }

    /// <summary>
    /// Cull modes: 0 none, 1 front faces, 2 back faces.
    /// </summary>
    public enum AccelerationStructureCullMode : int
    {
        None = 0,
        Front = 1,
        Back = 2,
    }

    public enum AccelerationStructureVisualizationMode : int
    {
        None = 0,
        OpacityMicromap = 1,
    }

    /// <summary>
    /// Two counts, nodes and boxes, for a hierarchy.
    /// </summary>
    public struct AsHierarchyDesc
    {
        public uint Nodes;
        public uint Boxes;
    }

    /// <summary>
    /// The two ulong fields come first, and the remaining 32-bit fields follow without gaps.
    /// IsOfflineBuild is a uint rather than a bool, so it occupies four bytes.
    /// </summary>
    public struct BlasDesc
    {
        public ulong Address;
        public ulong MemorySize;
        public uint IsOfflineBuild;
        public uint NumInstances;
        public uint NumTriangles;
        public uint NumLeafBounds;
        public uint NumLeaves;
        public uint NumGeometries;
        public uint KDOPTesselationFactorN;
        public uint KDOPSizeOfApexPointMap;
        public uint NumFP16Nodes;
        public uint NumFP32Nodes;
        public float TreeSAH;
    }

    /// <summary>
    /// A default value (all zeros) is an ARCBALL camera with version 0. Each vector is spelled out
    /// as four X, Y, Z, W floats rather than an array, so the struct stays a fixed-size block.
    /// </summary>
    public struct CameraDesc
    {
        public CameraType Type;
        public int Version;
        /// <summary>
        /// U1 makes this bool one byte; with the next bool, two bytes sit between the int Version
        /// and the first float, and sequential layout pads up to the float alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mContinuousRendering;
        [MarshalAs(UnmanagedType.U1)]
        public bool mYUp;
        /// <summary>
        /// Four components of the rotation quaternion, in X, Y, Z, W order.
        /// </summary>
        public float mQuatX;
        public float mQuatY;
        public float mQuatZ;
        public float mQuatW;
        public float mPanX;
        public float mPanY;
        public float mPanZ;
        public float mPanW;
        public float mZoom;
        public float mEyePositionX;
        public float mEyePositionY;
        public float mEyePositionZ;
        public float mEyePositionW;
        public float mFocusPositionX;
        public float mFocusPositionY;
        public float mFocusPositionZ;
        public float mFocusPositionW;
        public float mUpDirectionX;
        public float mUpDirectionY;
        public float mUpDirectionZ;
        public float mUpDirectionW;
        public float mYaw;
        public float mPitch;
        public float mFOVDegrees;
        public float mAspectRatio;
        public float mNearPlaneDistance;
        public float mFarPlaneDistance;
        public float mPositionX;
        public float mPositionY;
        public float mPositionZ;
        public float mPositionW;
        [MarshalAs(UnmanagedType.U1)]
        public bool mLeftHandedCamera;
        public int mSpeed;
    }

    /// <summary>
    /// Twelve one-byte key flags are followed by two ints, so sequential layout places `mouseDx` at
    /// byte offset 12 and the struct is 24 bytes. The timestamp is a float in milliseconds.
    /// </summary>
    public struct CameraKeyboardStatus
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveForward;
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveBackward;
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveLeft;
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveRight;
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveUp;
        [MarshalAs(UnmanagedType.U1)]
        public bool MoveDown;
        [MarshalAs(UnmanagedType.U1)]
        public bool FastModifier;
        [MarshalAs(UnmanagedType.U1)]
        public bool SlowModifier;
        [MarshalAs(UnmanagedType.U1)]
        public bool ViewUp;
        [MarshalAs(UnmanagedType.U1)]
        public bool ViewDown;
        [MarshalAs(UnmanagedType.U1)]
        public bool ViewLeft;
        [MarshalAs(UnmanagedType.U1)]
        public bool ViewRight;
        public int mouseDx;
        public int mouseDy;
        public float timestampMs;
    }

    /// <summary>
    /// The value 0 (ARCBALL) is what a zero-initialized CameraDesc selects.
    /// </summary>
    public enum CameraType : int
    {
        ARCBALL = 0,
        FREE = 1,
    }

    /// <summary>
    /// Transfer curves, listed linear, sRGB, then ST 2084.
    /// </summary>
    public enum DisplayCurve : int
    {
        Linear = 0,
        sRGB = 1,
        ST2084 = 2,
    }

    public enum DisplayPurpose : int
    {
        Surface = 0,
        Native = 1,
        HDR = 2,
    }

    /// <summary>
    /// A source that renders at a requested size and then copies its image into a caller buffer;
    /// every call returns an int status. HDRTexture implements all four members.
    /// </summary>
    public interface GpuImageSource
    {
        int Render(int width, int height);
        int Swap(IntPtr buffer, int pixelWidth, int pixelHeight, int bytesPerPixel);
        int GetHeight();
        int GetWidth();
    }

    /// <summary>
    /// The values are powers of two, so they can be combined; for example, IS_UINT32 | IS_DEPTH is
    /// 5.
    /// </summary>
    public enum HDRTextureCreationFlags : int
    {
        IS_UINT32 = 1,
        IS_SINT32 = 2,
        IS_DEPTH = 4,
    }

    /// <summary>
    /// Transform is embedded by value (12 floats), so it sits between InstanceIndex and InstanceID
    /// in the layout.
    /// </summary>
    public struct InstanceDesc
    {
        public uint AccelerationId;
        public uint IndexInBlas;
        public uint InstanceIndex;
        public TransformMatrix Transform;
        public uint InstanceID;
        public uint InstanceMask;
        public uint InstanceContributionToHitGroupIndex;
        public uint Flags;
    }

    /// <summary>
    /// Values 0 through 4; IDLE is the zero default reported in MeshMouseFeedback.
    /// </summary>
    public enum MeshCameraMovement : int
    {
        IDLE = 0,
        PAN = 1,
        ROTATE = 2,
        ZOOM = 3,
        FREECAM = 4,
    }

    public enum MeshColoring : int
    {
        Wireframe = 0,
        Identical = 1,
        Random = 2,
    }

    /// <summary>
    /// Seven RGBA colors, each stored as four consecutive floats (r, g, b, a), for 28 floats in
    /// all.
    /// </summary>
    public struct MeshCreationOptions
    {
        public float WireframeColor_r;                          /**< Wireframe data. */
        public float WireframeColor_g;                          /**< Wireframe data. */
        public float WireframeColor_b;                          /**< Wireframe data. */
        public float WireframeColor_a;                          /**< Wireframe data. */

        public float SharedLineColor_r;                         /**< Shared line data. */
        public float SharedLineColor_g;                         /**< Shared line data. */
        public float SharedLineColor_b;                         /**< Shared line data. */
        public float SharedLineColor_a;                         /**< Shared line data. */

        public float PrimitiveColor_r;                          /**< Primitive Color data. */
        public float PrimitiveColor_g;                          /**< Primitive Color data. */
        public float PrimitiveColor_b;                          /**< Primitive Color data. */
        public float PrimitiveColor_a;                          /**< Primitive Color data. */

        public float SelectedPrimitiveColor_r;                  /**< Selected Primitive Color data. */
        public float SelectedPrimitiveColor_g;                  /**< Selected Primitive Color data. */
        public float SelectedPrimitiveColor_b;                  /**< Selected Primitive Color data. */
        public float SelectedPrimitiveColor_a;                  /**< Selected Primitive Color data. */

        public float SelectedPrimitiveLineColor_r;              /**< Selected Primitive Line Color data. */
        public float SelectedPrimitiveLineColor_g;              /**< Selected Primitive Line Color data. */
        public float SelectedPrimitiveLineColor_b;              /**< Selected Primitive Line Color data. */
        public float SelectedPrimitiveLineColor_a;              /**< Selected Primitive Line Color data. */

        public float VertexColor_r;                             /**< Vertex data. */
        public float VertexColor_g;                             /**< Vertex data. */
        public float VertexColor_b;                             /**< Vertex data. */
        public float VertexColor_a;                             /**< Vertex data. */

        public float SelectedVertexColor_r;                     /**< Selected Vertex data. */
        public float SelectedVertexColor_g;                     /**< Selected Vertex data. */
        public float SelectedVertexColor_b;                     /**< Selected Vertex data. */
        public float SelectedVertexColor_a;                     /**< Selected Vertex data. */
    }

    /// <summary>
    /// YES is 0, so a zero-initialized value means YES, not NO.
    /// </summary>
    public enum MeshIgnoreW : int
    {
        YES = 0,
        NO = 1,
    }

    public enum MeshLighting : int
    {
        None = 0,
        Flat = 1,
    }

    /// <summary>
    /// Holds a MeshPrimitiveSelectionResult, which contains an array reference, so this struct is
    /// not blittable either.
    /// </summary>
    public struct MeshMouseFeedback
    {
        public MeshCameraMovement CameraMovement;
        public MeshPrimitiveSelectionResult SelectionResult;
    }

    public struct MeshPrimitiveSelectionResult
    {
        public MeshSelectionMode Mode;
        public uint VertexCountPerPrimitive;
        public uint VertexCountPerInstance;
        public int HResult;
        /// <summary>
        /// A managed array reference, not inline data; because of it, C# code cannot take a pointer
        /// to this struct the way HDRTexture does with RenderParams.
        /// </summary>
        public uint[] SelectedElements;
    }

    /// <summary>
    /// A zero-initialized value selects vertex selection mode, wireframe coloring, no lighting, no
    /// AS coloring or culling, and leaves every flag false and every float 0.
    /// </summary>
    public struct MeshRenderingOptions
    {
        public MeshSelectionMode Mode;
        public MeshColoring Coloring;
        public MeshLighting Lighting;
        public AccelerationStructureColoring ASColoring;
        public AccelerationStructureCullMode ASCullMode;
        public AccelerationStructureVisualizationMode VisualizationMode;
        public float LineThickness;
        [MarshalAs(UnmanagedType.U1)]
        public bool ShowWireframe;
        [MarshalAs(UnmanagedType.U1)]
        public bool DiscardOMMTransparent;
        [MarshalAs(UnmanagedType.U1)]
        public bool ForceOMM2StateMode;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertNormals;
        [MarshalAs(UnmanagedType.U1)]
        public bool ShowVisibleMeshOnly;
        [MarshalAs(UnmanagedType.U1)]
        public bool ShowMeshInScreenSpace;
        [MarshalAs(UnmanagedType.U1)]
        public bool UseRenderTargetDimensions;
        [MarshalAs(UnmanagedType.U1)]
        public bool InvertX;
        [MarshalAs(UnmanagedType.U1)]
        public bool HierarchyDepthWrites;
        /// <summary>
        /// BoxAlpha and TriAlpha are separate float alphas that follow the block of one-byte flags.
        /// </summary>
        public float BoxAlpha;
        public float TriAlpha;
        [MarshalAs(UnmanagedType.U1)]
        public bool DrawRays;
    }

    public enum MeshSelectionMode : int
    {
        Vertex = 0,
        Primitive = 1,
        Instance = 2,
    }

    /// <summary>
    /// Values 0 to 3 identify which viewer kind the options apply to.
    /// </summary>
    public enum MeshViewerType : int
    {
        IA = 0,
        VS = 1,
        BVH = 2,
        AS = 3,
    }

    /// <summary>
    /// Auto is 0, so it is the default; Both is 3, numerically Leaves (1) plus Hierarchy (2).
    /// </summary>
    public enum RenderMode : int
    {
        Auto = 0,
        Leaves = 1,
        Hierarchy = 2,
        Both = 3,
    }

    /// <summary>
    /// Passed by address to the native Render; Render(int, int) fills only these two fields.
    /// </summary>
    public struct RenderParams
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Two ints of coordinates plus two padding ints make each element 16 bytes. Render pins an
    /// array of these and passes its length as the count.
    /// </summary>
    public struct SamplePosition
    {
        public int u;
        public int v;
        public int padding0;
        public int padding1;
    }

    /// <summary>
    /// Powers of two so they can be combined; NONE is 0.
    /// </summary>
    public enum TLAS_BUILD_EDIT_FLAGS : int
    {
        TLAS_BUILD_EDIT_FLAGS_NONE = 0,
        TLAS_BUILD_EDIT_FLAGS_DELETE = 1,
        TLAS_BUILD_EDIT_FLAGS_FORCEOPAQUE = 2,
        TLAS_BUILD_EDIT_FLAGS_FORCENONOPAQUE = 4,
    }

    public enum TLAS_BUILD_EDIT_LOCATION_TYPE : int
    {
        TLAS_BUILD_EDIT_LOCATION_TYPE_INSTANCEINDEX = 0,
        TLAS_BUILD_EDIT_LOCATION_TYPE_BLASADDR = 1,
        TLAS_BUILD_EDIT_LOCATION_TYPE_ALLINSTANCES = 2,
    }

    /// <summary>
    /// Two 4-byte enums and a uint fill 12 bytes. Sequential layout then pads 4 bytes so that the
    /// ulong BlasAddr starts at offset 16, for 24 bytes in total.
    /// </summary>
    public struct TlasBuildEditPatch
    {
        public TLAS_BUILD_EDIT_LOCATION_TYPE EditLocationType;
        public TLAS_BUILD_EDIT_FLAGS EditFlags;
        public uint InstanceIndex;
        public ulong BlasAddr;
    }

    /// <summary>
    /// The ulong fields sit at offsets 0 and 16, the two uints between them, then the scene bounds
    /// as six floats: the three minima before the three maxima.
    /// </summary>
    public struct TlasDesc
    {
        public ulong MemorySize;
        public uint OfflineBuilds;
        public uint HierarchyCount;
        public ulong TotalMemorySize;
        public float mSceneBoundsMinX;
        public float mSceneBoundsMinY;
        public float mSceneBoundsMinZ;
        public float mSceneBoundsMaxX;
        public float mSceneBoundsMaxY;
        public float mSceneBoundsMaxZ;
    }

    /// <summary>
    /// Twelve floats ordered so that the m0, m1 and m2 values for x come first, then those for y, z
    /// and w.
    /// </summary>
    public struct TransformMatrix
    {
        public float m0x;
        public float m1x;
        public float m2x;
        public float m0y;
        public float m1y;
        public float m2y;
        public float m0z;
        public float m1z;
        public float m2z;
        public float m0w;
        public float m1w;
        public float m2w;
    }
}
