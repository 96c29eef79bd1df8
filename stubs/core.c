/*
 * A stand-in for the native raycasting core of the volume viewer: it renders nothing. It stands
 * for a loaded volume of 128 x 96 x 64 voxels, keeps only the state that its own later calls read
 * back, and writes one line for each call that tells it something to standard output, or appends
 * it to the file named by the environment variable CORE_LOG.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct Core
{
    int axisDirections;
    int transferIndex;
} Core;

_Static_assert(sizeof(Core) <= 248, "the core must fit the block that CreateViewerBridge gives it");

/* The volume's size along x, y and z. */
static const int volumeSize[3] = { 128, 96, 64 };

/* For each axisDirections value, the volume axis along the viewport's x, its y, and through the slices. */
static const int axisIndex[6][3] = { { 0, 1, 2 }, { 0, 2, 1 }, { 1, 0, 2 }, { 1, 2, 0 }, { 2, 0, 1 }, { 2, 1, 0 } };

static void tell(const char *format, ...)
{
    const char *path = getenv("CORE_LOG");
    FILE *out = path && *path ? fopen(path, "a") : stdout;
    va_list args;
    if (!out)
        return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out == stdout)
        fflush(out);
    else
        fclose(out);
}

Core *ConstructCore(Core *core)
{
    core->axisDirections = 0;
    core->transferIndex = 0;
    tell("ConstructCore");
    return core;
}

void DestructCore(Core *core) { tell("DestructCore"); }

unsigned char CoreAttachViewport(Core *core, void *handle, int sizex, int sizey)
{
    tell("AttachViewport %p %d %d", handle, sizex, sizey);
    return handle != NULL;
}

void CoreDetachViewport(Core *core) { tell("DetachViewport"); }

void CoreSetViewportSize(Core *core, int sizex, int sizey) { tell("SetViewportSize %d %d", sizex, sizey); }

void CoreSetAxisDirections(Core *core, int aD)
{
    core->axisDirections = aD;
    tell("SetAxisDirections %d", aD);
}

int CoreGetAxisIndexX(Core *core) { return axisIndex[core->axisDirections][0]; }

int CoreGetAxisIndexY(Core *core) { return axisIndex[core->axisDirections][1]; }

int CoreGetAxisIndexZ(Core *core) { return axisIndex[core->axisDirections][2]; }

void CoreSetSliceNumber(Core *core, int sliceNr) { tell("SetSliceNumber %d", sliceNr); }

int CoreGetSliceCount(Core *core) { return volumeSize[axisIndex[core->axisDirections][2]]; }

void CoreSetTransferPoint(Core *core, int index, unsigned char r, unsigned char g, unsigned char b, unsigned char alpha, int value)
{
    tell("SetTransferPoint %d %d %d %d %d %d", index, r, g, b, alpha, value);
}

void CoreResetTransferFunction(Core *core) { tell("ResetTransferFunction"); }

void CoreSetTransferColor(Core *core, unsigned char r, unsigned char g, unsigned char b, unsigned char alpha, int value)
{
    tell("SetTransferColor %d %d %d %d %d %d", core->transferIndex, r, g, b, alpha, value);
}

void CoreSetTransferIndex(Core *core, int index)
{
    core->transferIndex = index;
    tell("SetTransferIndex %d", index);
}

void CoreSetActive(Core *core, unsigned char isActive) { tell("SetActive %s", isActive ? "true" : "false"); }

void CoreSetViewMode(Core *core, int vm) { tell("SetViewMode %d", vm); }

void CoreSetRotation(Core *core, float xRotation, float yRotation) { tell("SetRotation %g %g", xRotation, yRotation); }

void CoreSetRaycastMode(Core *core, int rM) { tell("SetRaycastMode %d", rM); }

void CoreSetLuminance(Core *core, float lum) { tell("SetLuminance %g", lum); }

void CoreSetThreshold(Core *core, float threshold) { tell("SetThreshold %g", threshold); }

void CoreSetStepSize(Core *core, float stepSize) { tell("SetStepSize %g", stepSize); }
