/*
 * Turns a rotation into yaw and pitch in radians by transforming the forward axis -Z with the
 * rotation's conjugate.
 */
using System;
using System.Numerics;

namespace dalbeVia.Core
{
    public static class Core_QuaternionExtensions
    {
        public static void ToYawPitch(this Quaternion InRot, out float OutYaw, out float OutPitch)
        {
            Vector3 Transform = Vector3.Transform(-Vector3.UnitZ, Quaternion.Conjugate(InRot));
            Vector3 V = Vector3.Normalize(Transform);

            // For the identity rotation the vector is (0,0,-1), giving yaw Atan2(0, 1) = 0 and
            // pitch Asin(0) = 0.
            OutYaw = (float)Math.Atan2(V.X, -V.Z);
            OutPitch = (float)Math.Asin(-V.Y);

            if (OutPitch < -(float)Math.PI / 2.0f)
            {
                OutYaw = -(float)Math.PI - OutYaw;
                OutPitch += (float)Math.PI;
            }
            if (OutPitch > (float)Math.PI / 2.0f)
            {
                OutYaw = (float)Math.PI - OutYaw;
                OutPitch -= (float)Math.PI;
            }
        }
    }
}
