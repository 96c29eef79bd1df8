/*
 * Binds a native library named "core" and a cdecl allocator pair from msvcrt.dll through P/Invoke,
 * and exposes static methods that drive one native Core object through a GUIAppBridge pointer.
 * CreateViewerBridge allocates and constructs the Core and stores its pointer in the first
 * pointer-sized field of the bridge. Every other bridge method reads that same field back and
 * passes its arguments unchanged to the matching native call. CreateViewerBridge must therefore
 * run before any other bridge method, and DisposeViewerBridge, which destructs and frees the Core,
 * must run after the last one. Main starts a Windows Forms message loop on Form1.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class Module1
{
    /// <summary>
    /// Returns size raw bytes from msvcrt.dll; CreateViewerBridge uses it for Core storage, and the
    /// block goes back only through the delete import below, the matching release for this
    /// allocator.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", CharSet = CharSet.None, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", CharSet = CharSet.None, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* block);

    /// <summary>
    /// Runs the native constructor over memory that is already allocated and returns a Core
    /// pointer; CreateViewerBridge stores this returned pointer rather than the block it passed in.
    /// </summary>
    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe Core* ConstructCore(Core* core);

    /// <summary>
    /// DisposeViewerBridge calls this before delete on the same pointer, so the block is released
    /// only after this teardown has run.
    /// </summary>
    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestructCore(Core* core);

    /// <summary>
    /// UnmanagedType.U1 marshals the result as one byte, so the native side is read as returning a
    /// one-byte bool instead of the default four-byte Win32 BOOL.
    /// </summary>
    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool CoreAttachViewport(Core* core, void* handle, int sizex, int sizey);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreDetachViewport(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetViewportSize(Core* core, int sizex, int sizey);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetAxisDirections(Core* core, axisDirections aD);

    /// <summary>
    /// The three axis-index getters query the native core on every call; nothing is cached on the
    /// managed side.
    /// </summary>
    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CoreGetAxisIndexX(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CoreGetAxisIndexY(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CoreGetAxisIndexZ(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetSliceNumber(Core* core, int sliceNr);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CoreGetSliceCount(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetTransferPoint(Core* core, int index, byte r, byte g, byte b, byte alpha, int value);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreResetTransferFunction(Core* core);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetTransferColor(Core* core, byte r, byte g, byte b, byte alpha, int value);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetTransferIndex(Core* core, int index);

    /// <summary>
    /// The parameter is marshaled as a single byte for the same reason as the return value of
    /// CoreAttachViewport.
    /// </summary>
    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetActive(Core* core, [MarshalAs(UnmanagedType.U1)] bool isActive);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetViewMode(Core* core, viewMode vm);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetRotation(Core* core, float xRotation, float yRotation);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetRaycastMode(Core* core, RaycastMode rM);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetLuminance(Core* core, float lum);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetThreshold(Core* core, float threshold);

    [DllImport("core")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoreSetStepSize(Core* core, float stepSize);

    internal static unsafe GUIAppBridge* CreateViewerBridge(GUIAppBridge* bridge)
    {
        // sizeof(Core) is the managed size of the Core struct; ConstructCore writes into exactly
        // this block, so that size must match the native object layout.
        Core* memory = (Core*)@new((uint)sizeof(Core));
        bool constructed = false;
        Core* core = null;
        try
        {
            // If the allocation returned null, construction is skipped, core stays null, and the
            // bridge ends up holding null.
            if (memory != null)
            {
                core = ConstructCore(memory);
            }
            // This is set only after ConstructCore returns. If the constructor throws, the finally
            // block frees the still-unowned memory and the exception propagates; on success the
            // block is kept as the Core's storage.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        *(Core**)bridge = core;
        // The Core pointer, possibly null, now sits in the bridge's first pointer-sized slot,
        // which every wrapper below dereferences; the same bridge pointer is returned to the
        // caller.
        return bridge;
    }

    /// <summary>
    /// Destroys the core created in CreateViewerBridge and returns its block to the same operator
    /// delete that pairs with its operator new; a null core, as delete would, is left alone.
    /// </summary>
    internal static unsafe void DisposeViewerBridge(GUIAppBridge* bridge)
    {
        Core* core = *(Core**)bridge;
        // Skips both calls when CreateViewerBridge stored null after a failed allocation, so
        // DestructCore never sees a null core.
        if (core != null)
        {
            DestructCore(core);
            delete(core);
        }
    }

    /// <summary>
    /// The window handle and the pixel size go to the native side as is, and the bool result comes
    /// straight back from CoreAttachViewport.
    /// </summary>
    internal static unsafe bool AttachViewport(GUIAppBridge* bridge, void* handle, int sizex, int sizey)
    {
        return CoreAttachViewport(*(Core**)bridge, handle, sizex, sizey);
    }

    internal static unsafe void DetachViewport(GUIAppBridge* bridge)
    {
        CoreDetachViewport(*(Core**)bridge);
    }

    /// <summary>
    /// Sizes are forwarded without validation, so zero or negative values reach the native side
    /// unchanged.
    /// </summary>
    internal static unsafe void SetViewportSize(GUIAppBridge* bridge, int sizex, int sizey)
    {
        CoreSetViewportSize(*(Core**)bridge, sizex, sizey);
    }

    internal static unsafe void SetAxisDirections(GUIAppBridge* bridge, axisDirections aD)
    {
        CoreSetAxisDirections(*(Core**)bridge, aD);
    }

    internal static unsafe int GetAxisIndexX(GUIAppBridge* bridge)
    {
        return CoreGetAxisIndexX(*(Core**)bridge);
    }

    internal static unsafe int GetAxisIndexY(GUIAppBridge* bridge)
    {
        return CoreGetAxisIndexY(*(Core**)bridge);
    }

    internal static unsafe int GetAxisIndexZ(GUIAppBridge* bridge)
    {
        return CoreGetAxisIndexZ(*(Core**)bridge);
    }

    internal static unsafe void SetSliceNumber(GUIAppBridge* bridge, int sliceNr)
    {
        CoreSetSliceNumber(*(Core**)bridge, sliceNr);
    }

    internal static unsafe int GetSliceCount(GUIAppBridge* bridge)
    {
        return CoreGetSliceCount(*(Core**)bridge);
    }

    /// <summary>
    /// The byte parameters hold each colour and alpha channel to 0–255 at the call site; for
    /// example, an int 300 cast to byte wraps to 44 before it reaches here.
    /// </summary>
    internal static unsafe void SetTransferPoint(GUIAppBridge* bridge, int index, byte r, byte g, byte b, byte alpha, int value)
    {
        CoreSetTransferPoint(*(Core**)bridge, index, r, g, b, alpha, value);
    }

    internal static unsafe void ResetTransferFunction(GUIAppBridge* bridge)
    {
        CoreResetTransferFunction(*(Core**)bridge);
    }

    /// <summary>
    /// Same channel layout as SetTransferPoint, but it takes no index argument.
    /// </summary>
    internal static unsafe void SetTransferColor(GUIAppBridge* bridge, byte r, byte g, byte b, byte alpha, int value)
    {
        CoreSetTransferColor(*(Core**)bridge, r, g, b, alpha, value);
    }

    internal static unsafe void SetTransferIndex(GUIAppBridge* bridge, int index)
    {
        CoreSetTransferIndex(*(Core**)bridge, index);
    }

    internal static unsafe void SetActive(GUIAppBridge* bridge, bool isActive)
    {
        CoreSetActive(*(Core**)bridge, isActive);
    }

    internal static unsafe void SetViewMode(GUIAppBridge* bridge, viewMode vm)
    {
        CoreSetViewMode(*(Core**)bridge, vm);
    }

    /// <summary>
    /// Both angles are passed as floats with no clamping or unit conversion in this layer.
    /// </summary>
    internal static unsafe void SetRotation(GUIAppBridge* bridge, float xRotation, float yRotation)
    {
        CoreSetRotation(*(Core**)bridge, xRotation, yRotation);
    }

    internal static unsafe void SetRaycastMode(GUIAppBridge* bridge, RaycastMode rM)
    {
        CoreSetRaycastMode(*(Core**)bridge, rM);
    }

    internal static unsafe void SetLuminance(GUIAppBridge* bridge, float lum)
    {
        CoreSetLuminance(*(Core**)bridge, lum);
    }

    internal static unsafe void SetThreshold(GUIAppBridge* bridge, float threshold)
    {
        CoreSetThreshold(*(Core**)bridge, threshold);
    }

    internal static unsafe void SetStepSize(GUIAppBridge* bridge, float stepSize)
    {
        CoreSetStepSize(*(Core**)bridge, stepSize);
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread, which this attribute gives
    /// the entry thread.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
        // Both settings must be applied before the first window is created;
        // SetCompatibleTextRenderingDefault throws InvalidOperationException if it is called after
        // that point.
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        // Blocks and pumps messages until Form1 closes; all bridge calls from the UI happen during
        // this loop.
        System.Windows.Forms.Application.Run(new VolViz.Form1());
        // The exit code is 0 on every normal return from the message loop.
        return 0;
    }
}
