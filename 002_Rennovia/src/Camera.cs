/*
 * Keeps the eye position, look target, rotation and projection settings for a scene and turns them
 * into view, projection and rotation matrices each frame. Most accessors forward to a second
 * camera while UsingSecondCamera is true, so a caller can raise the flag, drive the other player's
 * camera through the same members, and lower it again, as SynchronizeToHeros does. Update runs
 * Synchron, then projection, look-at and rotation setup, and advances a screen shake while one is
 * running. Following, keyboard panning and XML import and export all move or read position and
 * target together.
 */
using System;
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
    /// <summary>
    /// Holds one camera's state plus a second camera in p2Camera; the UsingSecondCamera flag
    /// decides which one most members act on.
    /// </summary>
    public class Camera : Xmlable
    {
        /// <summary>
        /// Default clip planes copied into zNear and zFar by every constructor; MaxZ is derived
        /// from Z_FAR.
        /// </summary>
        public static readonly float Z_NEAR = 0.1f;
        public static readonly float Z_FAR = 5000f;

        public static readonly int PERS_WIDTH = 320;
        public static readonly int PERS_HEIGHT = 240;
        /// <summary>
        /// A quarter of PiOver4, so pi/16 radians (about 11.25 degrees); the default field of view
        /// for constructors that take none.
        /// </summary>
        public static readonly float FIELD_OF_VIEW = MathHelper.PiOver4 / 4;

        /// <summary>
        /// Default eye height above the z = 0 plane; SpanRatio measures the eye's Z offset from
        /// this value.
        /// </summary>
        public static readonly float CAM_DISTANCE = 1218f;

        /// <summary>
        /// Only the three sized constructors create this, as a Clone of the new camera; the
        /// parameterless constructor, which Clone itself uses, leaves it unset, so a clone has no
        /// second camera of its own.
        /// </summary>
        protected Camera p2Camera;
        /// <summary>
        /// While true, most getters and setters read and write p2Camera's fields instead of this
        /// instance's.
        /// </summary>
        public bool UsingSecondCamera { get; set; }
        /// <summary>
        /// Set to identity by the constructors and by Reset; WorldViewProjection places it between
        /// the rotation and view matrices.
        /// </summary>
        public Matrix World;
        protected Matrix viewMatrix;
        protected Matrix projMatrix;
        protected Matrix halfProjMatrix;
        /// <summary>
        /// Built by SetupRotation; RotationMatrix and WorldViewProjection use this instance's copy
        /// even while UsingSecondCamera is set.
        /// </summary>
        protected Matrix rotationMatrix;
        public bool UseRotation { get; set; }
        public bool RestrictTo1PView { get; set; }

        protected Vector3 target;
        protected Vector3 pos;
        /// <summary>
        /// Added to both eye and target in SetupLookAt, so it shifts the view without changing its
        /// direction; HandleShakeScreen sets it back to zero when a shake ends.
        /// </summary>
        protected Vector3 deviation;
        private Vector3 scrollSpeed;
        private Vector3 rot;
        /// <summary>
        /// Scales TopLeftTarget component by component in FinalTarget, moving the rotation pivot
        /// away from the target.
        /// </summary>
        private Vector3 parallax;
        public bool LockedControls
        {
            get { if (UsingSecondCamera) return p2Camera.lockedControls; return lockedControls; }
            set { if (UsingSecondCamera) p2Camera.lockedControls = value; else lockedControls = value; }
        }
        public Vector3 Parallax
        {
            get { return parallax;}
            set { parallax = value; }
        }

        protected float zNear;
        protected float zFar;
        private float scrollVelocity;
        protected float persWidthby2;
        protected float persHeightby2;
        /// <summary>
        /// Grows by three times TimeHelper.GlobalDelta per shake step until it passes the shake
        /// duration.
        /// </summary>
        protected float screenShakeCounter;
        private float fov;
        protected float shakeAmp;

        protected int persWidth;
        protected int persHeight;
        protected int curLine;

        /// <summary>
        /// When true, Synchron snaps the target's X and Y to the position each update while keeping
        /// the target's Z.
        /// </summary>
        protected bool isSynchronized;
        protected bool handleMotion;
        protected bool isFlat;
        protected bool subtleShake;
        protected bool screenShaking;
        protected bool lockedControls;
        protected string scriptFunc;

        public static Camera CurrentCamera;

        /// <summary>
        /// Returns the view width and height as a Vector2; Export writes this value under the
        /// Perspective element.
        /// </summary>
        public Vector2 Perspective
        {
            get 
            {
                if (UsingSecondCamera)
                    return p2Camera.Perspective;
                return new Vector2(persWidth, persHeight); 
            }
            set 
            {
                if (UsingSecondCamera)
                    p2Camera.Perspective = value;
                else
                    persWidth = (int)value.X; 
                persHeight = (int)value.Y; 
            }
        }

        public Matrix ViewMatrix
        {
            get { if (UsingSecondCamera) return p2Camera.viewMatrix; return viewMatrix; }
            set { if (UsingSecondCamera) p2Camera.viewMatrix = value; else viewMatrix = value; }
        }

        public Matrix ProjMatrix
        {
            get { if (UsingSecondCamera) return p2Camera.projMatrix; return projMatrix; }
            set { if (UsingSecondCamera) p2Camera.projMatrix = value; else projMatrix = value; }
        }

        /// <summary>
        /// Rotation is held in degrees and converted here. In XNA's row-vector order, X is applied
        /// first, then Y, then Z.
        /// </summary>
        public Matrix MatrixFromRot
        {
            get
            {
                if (UsingSecondCamera)
                    return p2Camera.MatrixFromRot;

                // A zero rotation skips the three trig-built matrices and returns identity
                // directly.
                if (rot == Vector3.Zero)
                    return Matrix.Identity;

                return (Matrix.CreateRotationX(MathHelper.ToRadians(Rotation.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(Rotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(Rotation.Z)));
            }
        }

        public Matrix RotationMatrix
        {
            get { return rotationMatrix; }
            set { rotationMatrix = value; }
        }

        public bool HandleMotion
        {
            get { if (UsingSecondCamera) return p2Camera.handleMotion;  return handleMotion; }
            set { if (UsingSecondCamera) p2Camera.handleMotion= value; else handleMotion = value; }
        }

        /// <summary>
        /// In row-vector order the vertex is rotated about the pivot first, then moved by World,
        /// then viewed and projected.
        /// </summary>
        public Matrix WorldViewProjection
        {
            get { if (UsingSecondCamera) return rotationMatrix * World * p2Camera.viewMatrix * p2Camera.projMatrix; return rotationMatrix * World * viewMatrix * projMatrix; }
        }

        public Vector3 Target
        {
            get{ if (UsingSecondCamera) return p2Camera.target; return target; }
            set { if (UsingSecondCamera) p2Camera.target = value; else target = value; }
        }

        /// <summary>
        /// Target minus the scaled top-left corner. Example: target (400,120,0) with half sizes 160
        /// and 120 gives TopLeftTarget (240,0,0); with parallax (0.5,0,0) the result is (400−120,
        /// 120, 0) = (280,120,0). SetupRotation uses this as its pivot.
        /// </summary>
        public Vector3 FinalTarget
        {
            get{ if (UsingSecondCamera) return (p2Camera.target - p2Camera.TopLeftTarget * parallax); return target - TopLeftTarget * parallax; }
        }

        public Vector3 Position
        {
            get { if (UsingSecondCamera) return p2Camera.pos; return pos; }
            set { if (UsingSecondCamera) p2Camera.pos = value; else pos = value; }
        }

        /// <summary>
        /// The setter moves the eye and puts the target directly below it at Z 0, so the camera
        /// looks straight down the Z axis at that point. The getter returns only the position.
        /// </summary>
        public Vector3 PosTarget
        {
            get { if (UsingSecondCamera) return p2Camera.pos; return pos; }
            set
            {
                if (UsingSecondCamera) 
                    p2Camera.PosTarget = value; 
                else
                {
                    Position = value;

                    target.X = value.X;
                    target.Y = value.Y;
                    target.Z = 0;
                }
            }
        }

        public Vector3 Rotation
        {
            get { if (UsingSecondCamera) return p2Camera.rot; return rot; }
            set { if (UsingSecondCamera) p2Camera.rot = value; else rot = value; }
        }

        public float Roll
        {
            get { return Rotation.Z; }
            set { if (UsingSecondCamera) p2Camera.rot.Z = value; else rot.Z = value; }
        }

        public float FOV
        {
            get { if (UsingSecondCamera) return p2Camera.fov; return fov; }
            set { if (UsingSecondCamera) p2Camera.fov = value; else fov = value; }
        }

        /// <summary>
        /// The getter always reads this instance's field; only the setter follows
        /// UsingSecondCamera, and Synchron writes through it.
        /// </summary>
        protected float PersWidthby2
        {
            get { return persWidthby2;}
            set { if (UsingSecondCamera) p2Camera.persWidthby2 = value; else persWidthby2 = value; }

        }
        protected float PersHeightby2
        {
            get { return persHeightby2; }
            set { if (UsingSecondCamera) p2Camera.persHeightby2 = value; else persHeightby2 = value; }

        }


        /// <summary>
        /// Float aspect ratio; 320×240 gives 1.333, which SetupProjection passes to the perspective
        /// matrix.
        /// </summary>
        public float Ratio
        {
            get { if (UsingSecondCamera) return p2Camera.Ratio; return persWidth / (float)persHeight; }
        }

        /// <summary>
        /// The height is halved with integer division before the cast, so 320×240 gives 320/120 =
        /// 2.667, and a height of 1 divides by zero, giving infinity.
        /// </summary>
        public float HalfRatio
        {
            get { if (UsingSecondCamera) return p2Camera.HalfRatio; return persWidth / (float)(persHeight / 2); }
        }

        public bool IsFlat
        {
            get { if (UsingSecondCamera) return p2Camera.isFlat; return isFlat; }
            set { if (UsingSecondCamera) p2Camera.isFlat = value; else isFlat = value; }
        }

        public Vector3 ScrollSpeed
        {
            get { if (UsingSecondCamera) return p2Camera.scrollSpeed; return scrollSpeed; }
            set { scrollSpeed = value; }
        }

        public float ScrollSpeedX
        {
            get { if (UsingSecondCamera) return p2Camera.scrollSpeed.X; return scrollSpeed.X; }
            set { if (UsingSecondCamera) p2Camera.scrollSpeed.X = value; else scrollSpeed.X = value; }
        }

        public float ScrollSpeedY
        {
            get { if (UsingSecondCamera) return p2Camera.scrollSpeed.Y; return scrollSpeed.Y; }
            set { if (UsingSecondCamera) p2Camera.scrollSpeed.Y = value; else scrollSpeed.Y = value; }
        }

        public float ScrollSpeedZ
        {
            get { if (UsingSecondCamera) return p2Camera.scrollSpeed.Z; return scrollSpeed.Z; }
            set { if (UsingSecondCamera) p2Camera.scrollSpeed.Z = value; else scrollSpeed.Z = value; }
        }

        public float ScrollVelocity
        {
            get { if (UsingSecondCamera) return p2Camera.scrollVelocity; return scrollVelocity; }
            set { if (UsingSecondCamera) p2Camera.scrollVelocity = value; else scrollVelocity = value; }
        }

        public float TargetX
        {
            get { return Target.X; }
            set { if (UsingSecondCamera) p2Camera.target.X = value; else target.X = value; }
        }

        public float TargetY
        {
            get { return Target.Y; }
            set { if (UsingSecondCamera) p2Camera.target.Y = value; else target.Y = value; }
        }

        public float TargetZ
        {
            get { return Target.Z; }
            set { if (UsingSecondCamera) p2Camera.target.Z = value; else target.Z = value; }
        }

        public float PosX
        {
            get { return Position.X; }
            set{ if (UsingSecondCamera) p2Camera.pos.X = value; else pos.X = value; }
        }

        public float PosY
        {
            get { return Position.Y; }
            set { if (UsingSecondCamera) p2Camera.pos.Y = value; else pos.Y = value; }
        }

        public float PosZ
        {
            get { return Position.Z; }
            set
            {
                if (UsingSecondCamera)
                    p2Camera.PosZ = value;
                else
                    if (value > this.MaxZ)
                        return;
                this.pos.Z = value;
            }
        }

        /// <summary>
        /// Twice the far plane, so 10000; on the single-camera path the PosZ setter returns without
        /// change when given a larger value.
        /// </summary>
        public float MaxZ
        {
            get { return Z_FAR * 2; }
        }

        /// <summary>
        /// Eye height above CAM_DISTANCE in steps of 145 units: Z 1218 gives 0, Z 1508 gives 2, and
        /// a lower eye gives a negative value. SynchronizeToPos narrows its horizontal clamp by 96
        /// units per step.
        /// </summary>
        public float SpanRatio
        {
            get
            {
                return (this.Position.Z - CAM_DISTANCE) / 145f;
            }
        }

        public float PosTargetX
        {
            get { return Position.X; }
            set
            {
                if (UsingSecondCamera) 
                    p2Camera.PosTargetX = value; 
                else 
                    pos.X = value; 
                target.X = value;
            }
        }

        public float PosTargetY
        {
            get { return Position.Y; }
            set
            {
                if (UsingSecondCamera) 
                    p2Camera.PosTargetY = value; 
                else 
                    pos.Y = value; 
                target.Y = value;
            }
        } 
        
        public float PosTargetZ
        {
            get { return Position.Z; }
            set
            {
                if (UsingSecondCamera) 
                    p2Camera.PosTargetZ = value; 
                else 
                    pos.Z = value; 
                target.Z = value;
            }
        }

        public float ZNear
        {
            get { if (UsingSecondCamera) return p2Camera.zNear; return zNear; }
            set { if (UsingSecondCamera) p2Camera.zNear = value; else zNear = value; }
        }

        public float ZFar
        {
            get { if (UsingSecondCamera) return p2Camera.zFar; return zFar; }
            set { if (UsingSecondCamera) p2Camera.zFar = value; else zFar = value; }
        }

        public int CurLine
        {
            get { if (UsingSecondCamera) return p2Camera.curLine; return curLine; }
            set { if (UsingSecondCamera) p2Camera.curLine = value; else curLine = value; }
        }

        public int PersWidth
        {
            get { if (UsingSecondCamera) return p2Camera.persWidth; return persWidth; }
            set { if (UsingSecondCamera) p2Camera.persWidth = value; else persWidth = value; }
        }

        public int PersHeight
        {
            get { if (UsingSecondCamera) return p2Camera.persHeight; return persHeight; }
            set { if (UsingSecondCamera) p2Camera.persHeight = value; else persHeight = value; }
        }

        public bool Synchronized
        {
            get { if (UsingSecondCamera) return p2Camera.Synchronized; return isSynchronized; }
            set { if (UsingSecondCamera) p2Camera.isSynchronized = value; else isSynchronized = value; }
        }

        public string ScriptFunction
        {
            get { if (UsingSecondCamera) return p2Camera.ScriptFunction; return scriptFunc; }
            set { if (UsingSecondCamera) p2Camera.scriptFunc = value; else scriptFunc = value; }
        }

        /// <summary>
        /// Corners are the position or target offset by the stored half sizes; with pos (160,120,z)
        /// and a 320×240 view, TopLeftPos is (0,0,z) and BottomRightPos is (320,240,z).
        /// </summary>
        public Vector3 TopLeftPos
        {
            get 
            {
                if (UsingSecondCamera)
                    return p2Camera.TopLeftPos;
                return pos - new Vector3(persWidthby2, persHeightby2, 0);
            }
        }

        public Vector3 TopLeftTarget
        {
            get
            {
                if (UsingSecondCamera)
                    return p2Camera.TopLeftTarget;
                return target - new Vector3(persWidthby2, persHeightby2, 0);
            }
        }

        public Vector3 BottomRightPos
        {
            get
            {
                if (UsingSecondCamera)
                    return p2Camera.BottomRightPos;
                return pos + new Vector3(persWidthby2, persHeightby2, 0);
            }
        }

        public Vector3 BottomRightTarget
        {
            get
            {
                if (UsingSecondCamera)
                    return p2Camera.BottomRightTarget;
                return target + new Vector3(persWidthby2, persHeightby2, 0);
            }
        }

        /// <summary>
        /// Halves the size with integer division instead of using the stored half sizes, and keeps
        /// full width and height; 320×240 at pos (160,120) gives the rectangle (0,0,320,240).
        /// </summary>
        public RectangleF Rect
        {
            get
            {
                if (UsingSecondCamera)
                    return p2Camera.Rect;
                else
                {
                    int halfW = persWidth / 2;
                    int halfH = persHeight / 2;
                    return new RectangleF(pos.X - halfW, pos.Y - halfH, persWidth, persHeight); 
                }
            }
        }

        /// <summary>
        /// Builds a perspective camera (isFlat false) with the given field of view. The half sizes
        /// are computed before Clone, so the second camera starts as a copy of the finished state.
        /// </summary>
        public Camera(float fieldOfView, Vector3 cameraPosition, Vector3 cameraTarget, int perspectiveWidth, int perspectiveHeight)
        {
            fov = fieldOfView;
            pos = cameraPosition;
            target = cameraTarget;

            zFar = Z_FAR;
            zNear = Z_NEAR;

            persWidth = perspectiveWidth;
            persHeight = perspectiveHeight;

            World = Matrix.Identity;

            isFlat = false;
            UsingSecondCamera = false;
            lockedControls = true;

            persWidthby2 = persWidth / 2;
            persHeightby2 = persHeight / 2;

            p2Camera = this.Clone();

            UseRotation = false;
            RestrictTo1PView = false;
        }

        /// <summary>
        /// Builds a flat camera: isFlat true makes SetupProjection use an orthographic matrix.
        /// </summary>
        public Camera(Vector3 cameraPosition, Vector3 cameraTarget, int perspectiveWidth, int perspectiveHeight)
        {
            UsingSecondCamera = false;
            fov = FIELD_OF_VIEW;
            pos = cameraPosition;
            target = cameraTarget;

            zFar = Z_FAR;
            zNear = Z_NEAR;

            persWidth = perspectiveWidth;
            persHeight = perspectiveHeight;

            World = Matrix.Identity;

            isFlat = true;
            lockedControls= true;

            persWidthby2 = persWidth / 2;
            persHeightby2 = persHeight / 2;

            p2Camera = this.Clone();

            UseRotation = false;
            RestrictTo1PView = false;
        }

        /// <summary>
        /// Centres the eye over the view at CAM_DISTANCE and aims straight down at z = 0; for
        /// 320×240 the eye is (160,120,1218) and the target (160,120,0).
        /// </summary>
        public Camera(int perspectiveWidth, int perspectiveHeight)
        {
            UsingSecondCamera = false;
            fov = FIELD_OF_VIEW;
            pos = new Vector3(perspectiveWidth / 2, perspectiveHeight / 2, CAM_DISTANCE);
            target = pos;
            target.Z = 0;

            zFar = Z_FAR;
            zNear = Z_NEAR;

            persWidth = perspectiveWidth;
            persHeight = perspectiveHeight;

            persWidthby2 = persWidth / 2;
            persHeightby2 = persHeight / 2;

            World = Matrix.Identity;

            isFlat = false;
            lockedControls = true;

            p2Camera = this.Clone();

            UseRotation = false;
            RestrictTo1PView = false;
        }

        /// <summary>
        /// Sets only the defaults. Position, target, size and the second camera stay unset, so
        /// callers such as Clone fill them through an object initializer.
        /// </summary>
        public Camera()
        {
            UsingSecondCamera = false;
            fov = FIELD_OF_VIEW;

            zFar = Z_FAR;
            zNear = Z_NEAR;

            isFlat = false;
            lockedControls = true;

            World = Matrix.Identity;

            UseRotation = false;
            RestrictTo1PView = false;
        }

        /// <summary>
        /// Reads through the public properties, so with UsingSecondCamera set it copies the second
        /// camera's values. Half sizes are not copied; they stay zero until Synchron runs on the
        /// copy.
        /// </summary>
        public Camera Clone()
        {
            return new Camera()
            {
                PersWidth = PersWidth,
                PersHeight = PersHeight,
                Position = Position,
                Target = Target,
                IsFlat = IsFlat,
                FOV = FOV,
            };
        }

        /// <summary>
        /// Recomputes half sizes from the current width and height with integer division, so a
        /// width of 321 gives 160.
        /// </summary>
        protected void Synchron()
        {
            if (Synchronized)
            {
                target = new Vector3(pos.X, pos.Y, target.Z);
            }

            PersWidthby2 = persWidth / 2;
            PersHeightby2 = persHeight / 2;
        }

        /// <summary>
        /// Synchron must run before the matrices because SetupLookAt reads the target it may move,
        /// and SetupRotation reads the half sizes through FinalTarget.
        /// </summary>
        public virtual void Update(float frametime)
        {
            Synchron();
            SetupMatrices();
            if (screenShaking)
                HandleShakeScreen();
        }

        /// <summary>
        /// For the second camera, only projection and look-at are rebuilt on p2Camera. No rotation
        /// or shake is applied, and that camera's own flag is false, so its writes go to itself.
        /// </summary>
        public virtual void Update()
        {
            if (UsingSecondCamera)
            {
                p2Camera.Synchron();
                p2Camera.SetupProjection();
                p2Camera.SetupLookAt();
            }
            else
                Update(0);
        }

        protected virtual void SetupMatrices()
        {
            SetupProjection();
            SetupLookAt();
            SetupRotation();
        }

        /// <summary>
        /// Uses world up as the up vector; the Y flip in SetupProjection makes screen Y grow
        /// downward.
        /// </summary>
        protected void SetupLookAt()
        {
            ViewMatrix = Matrix.CreateLookAt(pos + deviation, target + deviation, Vector3.Up);
        }

        /// <summary>
        /// Starts a shake. A subtle shake halves the sine rate in HandleShakeScreen and lasts 80
        /// counter units instead of 200.
        /// </summary>
        public void ShakeScreen(bool subtle)
        {
            screenShaking = true;
            subtleShake = subtle;

            if (subtle)
                this.shakeAmp = 8f;
            else
                this.shakeAmp = 2f;
        }

        /// <summary>
        /// The roll follows a sine of the total ticks scaled to ±0.05 degrees. It reaches the image
        /// only through SetupRotation when UseRotation is on.
        /// </summary>
        protected void HandleShakeScreen()
        {
            if (UsingSecondCamera)
                return;

            float inc = 0.2f;
            if (subtleShake)
                inc *= .5f;

            int duration = 200;
            if (subtleShake)
                duration = 80;

            // Example: a normal shake ends once the summed GlobalDelta passes 200/3 ≈ 66.7, a
            // subtle one once it passes 80/3 ≈ 26.7.
            screenShakeCounter += TimeHelper.GlobalDelta * 3f;  

            Roll = ((float)Math.Sin(TimeHelper.GetTotalTicks * inc)) * 0.05f;

            // Ending the shake clears the offset, roll and counter, so the next ShakeScreen starts
            // fresh.
            if (screenShakeCounter > duration)
            {
                deviation = Vector3.Zero;
                screenShaking = false;
                Roll = 0;
                screenShakeCounter = 0;
            }
        }

        /// <summary>
        /// Both branches flip Y. The orthographic matrix gets a negative height, and the
        /// perspective matrix is scaled by −1 on Y, so world Y grows downward on screen in either
        /// mode.
        /// </summary>
        protected void SetupProjection()
        {
            if (isFlat)
            {
                ProjMatrix = 
                    Matrix.CreateOrthographic(persWidth , -persHeight, zNear, zFar);
            }
            else
            {
                 ProjMatrix 
                    = Matrix.CreatePerspectiveFieldOfView(fov, Ratio, zNear, ZFar);
                 ProjMatrix *= Matrix.CreateScale(new Vector3(1, -1, 1));
            }
        }

        /// <summary>
        /// Translates the pivot to the origin, rotates, then translates back, so the scene turns
        /// around FinalTarget instead of the world origin.
        /// </summary>
        protected void SetupRotation()
        {
            if (!UseRotation)
            {
                RotationMatrix = Matrix.Identity;
                return;
            }

            Vector3 targ = FinalTarget;

            RotationMatrix = Matrix.CreateTranslation(-targ) * MatrixFromRot * Matrix.CreateTranslation(targ);
        }

        /// <summary>
        /// Hero 0 drives the main camera. In two-player mode the flag is raised so the same
        /// SynchronizeToPos call moves p2Camera toward hero 1, then the flag is lowered so later
        /// calls act on the main camera again.
        /// </summary>
        public void SynchronizeToHeros(Vector2 minimumMapPoint, Vector2 maximumMapPoint, ObjectLayer objLayer, bool instantlySet)
        {
            SynchronizeToPos(objLayer.Heroes[0].Character.CentrePos, minimumMapPoint, maximumMapPoint, objLayer, instantlySet);

            if (objLayer.Is2Player)
            {
                UsingSecondCamera = true;
                SynchronizeToPos(objLayer.Heroes[1].Character.CentrePos, minimumMapPoint, maximumMapPoint, objLayer, instantlySet);
                UsingSecondCamera = false;
            }
        }

        /// <summary>
        /// The parameter pos hides the field; vec keeps the camera's current Z, and PosTarget later
        /// forces the target's Z to 0.
        /// </summary>
        public void SynchronizeToPos(Vector2 pos, Vector2 minimumMapPoint, Vector2 maximumMapPoint, ObjectLayer objLayer, bool instantlySet)
        {
            Vector3 vec = new Vector3(pos, Position.Z);

            float ratio = SpanRatio;
            // Example: at SpanRatio 2 each horizontal bound moves in by 192 units. If the bounds
            // cross, the maximum check runs last and wins.
            minimumMapPoint.X = minimumMapPoint.X + 96 * ratio;
            maximumMapPoint.X = maximumMapPoint.X - 96 * ratio;

            if (vec.X < minimumMapPoint.X) vec.X = minimumMapPoint.X;
            if (vec.X > maximumMapPoint.X) vec.X = maximumMapPoint.X;
            if (vec.Y < minimumMapPoint.Y) vec.Y = minimumMapPoint.Y;
            if (vec.Y > maximumMapPoint.Y) vec.Y = maximumMapPoint.Y;

            // Points from the clamped point toward the current target; the negative speed below
            // reverses it, so the camera moves toward the point.
            Vector3 direction = new Vector3(Target.X, Target.Y, 0) - new Vector3(vec.X, vec.Y, 0);

            int minDistance = 4;

            // instantlySet snaps to the point. Otherwise the camera moves 5 units per TimeDelta
            // along the normalized direction only while it is more than 4 units off on either
            // axis, e.g. target X 100 and point X 110 give a step of (+5,0) times TimeDelta.
            if (instantlySet)
                PosTarget = vec;
            else
                if (Math.Abs(direction.X) > minDistance || Math.Abs(direction.Y) > minDistance)
                {
                    direction.Normalize();

                    float speed = -5;
                    PosTarget += direction * speed * objLayer.TimeDelta;
                }
        }

        /// <summary>
        /// Debug controls, skipped entirely while InputHelper.KeyDownCompound is true. F/H and T/G
        /// pan along the roll-adjusted axes, PageUp/PageDown and plus/minus raise or lower the eye
        /// at 0.1 and 1.1 per frametime unit, and comma/period change the roll; all are scaled by
        /// frametime.
        /// </summary>
        public void HandleInput()
        {
            if (InputHelper.KeyDownCompound())
                return;

            float val = 0.10f;
            if ( InputHelper.KeyDownContinous(Keys.F))
            {
                MoveX(-val * TimeHelper.GetFrametime);
            }

            if ( InputHelper.KeyDownContinous(Keys.H))
            {
                MoveX(val * TimeHelper.GetFrametime);
            }

            if ( InputHelper.KeyDownContinous(Keys.T))
            {
                MoveY(-val * TimeHelper.GetFrametime);
            }

            if ( InputHelper.KeyDownContinous(Keys.G))
            {
                MoveY(val * TimeHelper.GetFrametime);
            }

            // Parallax
            if (InputHelper.KeyDownContinous(Keys.PageUp))
            {
                PosZ -= 0.1f * TimeHelper.GetFrametime;
            }

            if (InputHelper.KeyDownContinous(Keys.PageDown))
            {
                PosZ += 0.1f * TimeHelper.GetFrametime;
            }

            if (InputHelper.KeyDownContinous(Keys.OemComma))
            {
                AddRoll (-0.1f);
            }

            if (InputHelper.KeyDownContinous(Keys.OemPeriod))
            {
                AddRoll (0.1f);
            }

            if (InputHelper.KeyDownContinous(Keys.OemPlus))
            {
                PosZ -= 1.1f * TimeHelper.GetFrametime;
            }

            if (InputHelper.KeyDownContinous(Keys.OemMinus))
            {
                PosZ += 1.1f * TimeHelper.GetFrametime;
            }
        }

        /// <summary>
        /// Keeps the roll within 0 to 360 by wrapping: going below 0 jumps to 360, and going past
        /// 360 drops to 0.
        /// </summary>
        protected void AddRoll(float value)
        {
            Roll += value * TimeHelper.GetFrametime;

            if (value < 0)
            {
                if (Roll < 0)
                    Roll = 360;
            }
            else
            {
                if (Roll > 360)
                    Roll = 0;
            }
        }

        /// <summary>
        /// Tilts the screen X axis by the roll as (1, tan(−roll)), then normalizes it; e.g. roll 45
        /// gives about (0.707,−0.707,0). Between 90 and 270 degrees the vector is negated so it
        /// keeps pointing along the turned axis.
        /// </summary>
        public Vector3 CamDirectionX()
        {
            Vector3 curDir = new Vector3(1, 0, 0);

            if (Roll != 0)
            {
                curDir.Y = (float)Math.Tan(MathHelper.ToRadians(-Roll));
                if (Math.Abs(Roll) < -90 || (Math.Abs(Roll) > 90 && Math.Abs(Roll) < 270))
                    curDir *= -1;

                curDir.Normalize();
            }

            return curDir;
        }

        /// <summary>
        /// Same as CamDirectionX for the Y axis, built as (tan(roll), 1); e.g. roll 45 gives about
        /// (0.707,0.707,0).
        /// </summary>
        public Vector3 CamDirectionY()
        {
            Vector3 curDir = new Vector3(0, 1, 0);

            if (Roll != 0)
            {
                float tany = (float)(Math.Tan(MathHelper.ToRadians(Roll)));
                curDir.X = tany;

                if (Math.Abs(Roll) < -90 || (Math.Abs(Roll) > 90 && Math.Abs(Roll) < 270))
                    curDir *= -1;

                curDir.Normalize();
            }

            return curDir;
        }

        /// <summary>
        /// Moving through PosTarget keeps the target under the eye and resets its Z to 0.
        /// </summary>
        public void MoveX(float val)
        {
            Vector3 camDir = CamDirectionX();
            camDir *= val;
            PosTarget += camDir;
        }

        public void MoveY(float val)
        {
            Vector3 camDir = CamDirectionY();
            camDir *= val;
            PosTarget += camDir;
        }

        /// <summary>
        /// Returns to the centred default of the sized constructor and clears rotation and world;
        /// half sizes and the shake offset are left as they are.
        /// </summary>
        public void Reset()
        {
            Position = new Vector3(persWidth / 2, persHeight / 2, CAM_DISTANCE);
            Target = new Vector3(persWidth / 2, persHeight / 2, 0);
            Rotation = Vector3.Zero;
            World = Matrix.Identity;
        }

        /// <summary>
        /// Takes the first Pos and Target elements found anywhere below the node; a missing element
        /// leaves that value unchanged. The Perspective element that Export writes is not read.
        /// </summary>
        public void Import(XElement node)
        {
            XElement nd = node;
            var find = nd.Descendants("Pos").FirstElement();
            if (find != null)
            {
                this.pos = MathFunctions.Vector3FromString(find.Value);
            }

            find = nd.Descendants("Target").FirstElement();
            if (find != null)
            {
                this.target = MathFunctions.Vector3FromString(find.Value);
            }
        }

        /// <summary>
        /// Writes a Camera element holding Pos, Target and Perspective as the vectors' ToString
        /// text. Import parses Pos and Target back with MathFunctions.Vector3FromString.
        /// </summary>
        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Camera");

            writer.WriteElementString("Pos", pos.ToString());
            writer.WriteElementString("Target", target.ToString());
            writer.WriteElementString("Perspective", this.Perspective.ToString());

            writer.WriteEndElement();
        }
    }
}
