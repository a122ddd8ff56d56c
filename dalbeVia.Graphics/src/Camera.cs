/*
 * Keeps a perspective camera's view, projection and frustum in step with its position, rotation,
 * range, FOV and the device size. Setters only mark the view or projection dirty. Tick rebuilds
 * each dirty part and, if either changed, the combined view-projection and its inverse. Rotation
 * holds the world-to-view rotation, so direction vectors are derived through its conjugate.
 */
using System;
using System.Numerics;

using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public class Camera
    {
        const Single DEFAULT_NEAR_PLANE = 1.0f;
        const Single DEFAULT_FAR_PLANE = 10000.0f;
        const Single DEFAULT_FOV = 80.0f;


        GraphicsDevice _Graphics;


        Matrix4x4 _InvViewProjection;


        Vector3 _Position;
        Quaternion _Rotation;


        /// <summary>
        /// Device size used for the last projection; starting at zero makes the first Tick with a
        /// positive device size build it.
        /// </summary>
        Int32 _LastWidth;
        Int32 _LastHeight;
        /// <summary>
        /// Starts false, so View stays Identity until Position or Rotation is assigned or LookAt is
        /// called.
        /// </summary>
        Boolean _IsDirtyView;
        Boolean _IsDirtyProjection;


        public Vector3 Position
        {
            get { return _Position; }
            set { _Position = value; _IsDirtyView = true; }
        }
        public Quaternion Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; _IsDirtyView = true; }
        }
        /// <summary>
        /// The conjugate turns view-space axes into world directions; forward is -Z, as with
        /// Matrix4x4.CreateLookAt.
        /// </summary>
        public Vector3 Forward { get { return Vector3.Transform(-Vector3.UnitZ, Quaternion.Conjugate(_Rotation)); } }
        public Vector3 Left { get { return Vector3.Transform(-Vector3.UnitX, Quaternion.Conjugate(_Rotation)); } }
        public Vector3 Up { get { return Vector3.Transform(Vector3.UnitY, Quaternion.Conjugate(_Rotation)); } }
        public Matrix4x4 InvViewProjection { get { return _InvViewProjection; } }


        public BoundingFrustum Frustum { get; private set; }
        public Matrix4x4 View { get; private set; }
        public Matrix4x4 StaticView { get; private set; }
        public Matrix4x4 Projection { get; private set; }
        public Matrix4x4 ViewProjection { get; private set; }
        public Vector2 Range { get; private set; }
        public Single AspectRatio { get; private set; }
        public Single FOV { get; private set; }


        public Camera(GraphicsDevice InGraphics)
        {
            if (InGraphics == null)
                throw new ArgumentNullException(nameof(InGraphics));

            _Graphics = InGraphics;


            Frustum = new BoundingFrustum();
            View = Matrix4x4.Identity;
            Projection = Matrix4x4.Identity;
            Range = new Vector2(DEFAULT_NEAR_PLANE, DEFAULT_FAR_PLANE);
            FOV = MathHelper.DegreesToRadians(DEFAULT_FOV);

            _Position = Vector3.Zero;
            _Rotation = Quaternion.Identity;
        }


        public void Tick(Single InDeltaTime)
        {
            Boolean ReRender = UpdateView();
                    // The |= operator does not short-circuit, so UpdateProjection runs even when
                    // the view already changed.
                    ReRender |= UpdateProjection();

            if (ReRender)
                UpdateViewProjection();
        }


        public void SetRange(Single InNearPlane, Single InFarPlane)
        {
            // A far plane at or before the near plane becomes near + 1, so SetRange(10, 5) stores
            // (10, 11).
            if (InFarPlane <= InNearPlane)
                InFarPlane = InNearPlane + 1;

            Range = new Vector2(InNearPlane, InFarPlane);
            _IsDirtyProjection = true;
        }
        public void SetFOV(Single InFOV)
        {
            FOV = MathHelper.DegreesToRadians(InFOV);
            _IsDirtyProjection = true;
        }


        public void LookAt(Vector3 InPoint)
        {
            // Uses the current position, so set Position first; assigning Rotation rather than the
            // field marks the view dirty.
            Matrix4x4 LookAt = Matrix4x4.CreateLookAt(_Position, InPoint, Vector3.UnitY);
            Rotation = Quaternion.CreateFromRotationMatrix(LookAt);
        }


        private Boolean UpdateView()
        {
            if (!_IsDirtyView)
                return false;

            _IsDirtyView = false;


            Matrix4x4 Rotation = Matrix4x4.CreateFromQuaternion(_Rotation);
            // Row-vector order: translate by -Position first, then rotate; StaticView keeps only
            // the rotation, without translation.
            View = Matrix4x4.CreateTranslation(-_Position) * Rotation;
            StaticView = Rotation;


            // The frustum target lies 10000 units along Forward regardless of Range, and it uses
            // the last AspectRatio, which is zero until a projection has been built.
            Vector3 RelativeForward = Forward * DEFAULT_FAR_PLANE;
            Frustum.Update(_Position, (_Position + RelativeForward), Vector3.UnitY, FOV, AspectRatio, Range.X, Range.Y);

            return true;
        }
        private Boolean UpdateProjection()
        {
            _IsDirtyProjection |= _Graphics.Width != _LastWidth || _Graphics.Height != _LastHeight;
            // A non-positive size returns early with the flag still set and the last size
            // unchanged, so the next Tick tries again.
            if (!_IsDirtyProjection || _Graphics.Width <= 0 || _Graphics.Height <= 0)
                return false;

            _LastWidth = _Graphics.Width;
            _LastHeight = _Graphics.Height;

            _IsDirtyProjection = false;


            // The cast avoids integer division: 1920x1080 gives about 1.778, not 1.
            AspectRatio = _Graphics.Width / (Single)_Graphics.Height;
            Projection = Matrix4x4.CreatePerspectiveFieldOfView(FOV, AspectRatio, Range.X, Range.Y);


            Vector3 RelativeForward = Forward * DEFAULT_FAR_PLANE;
            Frustum.Update(_Position, (_Position + RelativeForward), Vector3.UnitY, FOV, AspectRatio, Range.X, Range.Y);

            return true;
        }
        private void UpdateViewProjection()
        {
            ViewProjection = View * Projection;
            // Matrix4x4.Invert writes NaN entries and returns false when ViewProjection is
            // singular.
            Matrix4x4.Invert(ViewProjection, out _InvViewProjection);
        }
    }
}
