/*
 * Stand-in for the game's API, Vintagestory.API.MathTools: vectors, block positions and boxes, with
 * the arithmetic and distances that the mod calls.
 */
using System;

namespace Vintagestory.API.MathTools;

/// <summary>
/// Add changes the vector in place and returns it, while AddCopy and SubCopy return new vectors and
/// leave it unchanged; DistanceTo builds on SubCopy.
/// </summary>
public class Vec3d
{
    public double X, Y, Z;

    public Vec3d(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public Vec3d Add(double x, double y, double z)
    {
        X += x;
        Y += y;
        Z += z;
        return this;
    }

    public Vec3d AddCopy(double x, double y, double z) => new(X + x, Y + y, Z + z);
    public Vec3d SubCopy(double x, double y, double z) => new(X - x, Y - y, Z - z);
    public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double DistanceTo(Vec3d pos) => SubCopy(pos.X, pos.Y, pos.Z).Length();
}

public class Vec3f
{
    public float X, Y, Z;

    public Vec3f(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static Vec3f Zero => new(0, 0, 0);
}

public class BlockPos
{
    public int X, Y, Z;

    public BlockPos(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public BlockPos DownCopy(int length = 1) => new(X, Y - length, Z);
    public Vec3d ToVec3d() => new(X, Y, Z);
}

public class Cuboidf
{
    public float X1, Y1, Z1, X2, Y2, Z2;

    public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2)
    {
        X1 = x1;
        Y1 = y1;
        Z1 = z1;
        X2 = x2;
        Y2 = y2;
        Z2 = z2;
    }

    public float MaxY => Math.Max(Y1, Y2);
}
