/*
 * Exposes the camera state held in Myglobals statics as instance properties, with no storage of
 * its own. On request, it copies part of that state into the AmsDraw statics.
 */
namespace MIBEZO.Classes.View3D;

/// <summary>
/// Camera model (Adapter over Myglobals).
/// Keeps legacy call sites unchanged while exposing OOP properties for View3D.
/// </summary>
public sealed class ViewCamera3D : IViewCamera3D
{
    /// <summary>
    /// This is the instance View3DOrbitCamera.ApplyAngles pushes through. Every property goes to
    /// Myglobals, so any other instance would read and write the same values.
    /// </summary>
    public static readonly ViewCamera3D Shared = new ViewCamera3D();

    public double StartX
    {
        get => Myglobals.startX3d;
        // The int cast truncates toward zero, so setting 10.7 stores 10 and the getter then
        // returns 10.0.
        set => Myglobals.startX3d = (int)value;
    }

    public double StartY
    {
        get => Myglobals.startY3d;
        set => Myglobals.startY3d = (int)value;
    }

    public double Zoom
    {
        get => Myglobals.Zoom3d;
        set => Myglobals.Zoom3d = value;
    }

    public float RotateX
    {
        get => Myglobals.tXValue;
        set => Myglobals.tXValue = value;
    }

    public float RotateY
    {
        get => Myglobals.tYValue;
        set => Myglobals.tYValue = value;
    }

    public float RotateZ
    {
        get => Myglobals.tZValue;
        set => Myglobals.tZValue = value;
    }

    public double EyeX
    {
        get => Myglobals.EyeX;
        set => Myglobals.EyeX = value;
    }

    public double EyeY
    {
        get => Myglobals.EyeY;
        set => Myglobals.EyeY = value;
    }

    public double EyeZ
    {
        get => Myglobals.EyeZ;
        set => Myglobals.EyeZ = value;
    }

    public double RotatePivotX
    {
        get => Myglobals.RotatePointX3d;
        set => Myglobals.RotatePointX3d = value;
    }

    public double RotatePivotY
    {
        get => Myglobals.RotatePointY3d;
        set => Myglobals.RotatePointY3d = value;
    }

    public double RotatePivotZ
    {
        get => Myglobals.RotatePointZ3d;
        set => Myglobals.RotatePointZ3d = value;
    }

    public double OrbitYaw
    {
        get => Myglobals.valDX;
        set => Myglobals.valDX = value;
    }

    public double OrbitPitch
    {
        get => Myglobals.valDY;
        set => Myglobals.valDY = value;
    }

    public int Tadweer
    {
        get => Myglobals.Tadweer;
        set => Myglobals.Tadweer = value;
    }

    public double Aperture
    {
        get => Myglobals.Aperture;
        // The value is narrowed to float on set, so the getter may not return exactly the double
        // that was assigned.
        set => Myglobals.Aperture = (float)value;
    }

    /// <summary>Mirror camera snapshot into AmsDraw statics.</summary>
    public void ApplyToAmsDraw()
    {
        // The values are read through the properties, so they reflect whatever Myglobals holds at
        // call time. The eye position and the orbit yaw and pitch are not copied.
        AmsDraw.Tadweer = Tadweer;
        AmsDraw.Aperture = (float)Aperture;
        AmsDraw.RotatePointX3d = RotatePivotX;
        AmsDraw.RotatePointY3d = RotatePivotY;
        AmsDraw.RotatePointZ3d = RotatePivotZ;
        AmsDraw.tXValue = RotateX;
        AmsDraw.tYValue = RotateY;
        AmsDraw.tZValue = RotateZ;
        AmsDraw.startX3d = (int)StartX;
        AmsDraw.startY3d = (int)StartY;
        AmsDraw.Zoom3d = Zoom;
    }
}
