using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native core's object, only handled through a pointer; its size is the block that
/// CreateViewerBridge gives it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 248)]
internal struct Core
{
}

/// <summary>
/// Holds the native core's pointer in its first pointer-sized slot.
/// </summary>
internal struct GUIAppBridge
{
    public IntPtr core;
}

/// <summary>
/// The letters name the volume axis along the viewport's x, along its y, and through the slices.
/// </summary>
internal enum axisDirections { XYZ, XZY, YXZ, YZX, ZXY, ZYX }

internal enum viewMode { Slice, Raycast }

internal enum RaycastMode { MIP, Composite, Isosurface }
