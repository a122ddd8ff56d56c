/*
 * A value type holding rotation, position and scale, plus direction vectors and matrices derived
 * from them. Forward, Left and Up rotate -Z, -X and +Y by the conjugate of Rotation, which is its
 * inverse for unit quaternions. ToMatrix applies scale, then rotation, then translation in
 * System.Numerics row-vector order. ToMatrixNoScale leaves out the scale.
 */
using System.Numerics;
using dalbeVia.Net.Replication;

namespace Cuby
{
  public struct Transform
  {
    public Quaternion Rotation;
    public Vector3 Position;
    public Vector3 Scale;

    public Vector3 Forward { get { return Vector3.Transform(-Vector3.UnitZ, Quaternion.Conjugate(Rotation)); } }
    public Vector3 Left { get { return Vector3.Transform(-Vector3.UnitX, Quaternion.Conjugate(Rotation)); } }
    public Vector3 Up { get { return Vector3.Transform(Vector3.UnitY, Quaternion.Conjugate(Rotation)); } }

    public Matrix4x4 ToMatrix()
    {
      return Matrix4x4.CreateScale(Scale) * Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);
    }
    public Matrix4x4 ToMatrixNoScale()
    {
      return Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);
    }
  }
}
