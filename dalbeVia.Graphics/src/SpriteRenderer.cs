/*
 * Records sprite drawing as a command list between Begin and End and replays that list at End.
 * Begin resets the queue and marks the renderer active; texture, blend, scissor and clear changes
 * and draws are then appended as commands, and redundant texture, blend and scissor changes are
 * dropped. At End, RenderSprites walks the list, groups consecutive draws into batches and flushes
 * a batch whenever a state command arrives, so each state change applies only to the draws after
 * it. Subclasses provide the buffers, the default effect and the actual per-batch drawing, and
 * command and descriptor objects are pooled and reused across frames.
 */
using System;
using System.Numerics;

using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    public abstract class SpriteRenderer : CoreDisposable
    {
        /// <summary>
        /// These are command IDs; CommandDraw is the only one that ProcessCommand counts into a
        /// batch instead of applying at once.
        /// </summary>
        protected const int CommandDraw = 0;
        protected const int CommandSetTexture = 1;
        protected const int CommandSetBlendState = 2;
        protected const int CommandSetScissorRectangle = 3;
        protected const int CommandClear = 4;

        protected static Vector2 Zero = Vector2.Zero;
        /// <summary>
        /// Unit-square corners in the order that the two triangles of QuadIndices (0,1,2 and 0,2,3)
        /// expect.
        /// </summary>
        protected static readonly Vector2[] QuadVertices = { Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY };
        protected static readonly ushort[] QuadIndices = { 0, 1, 2, 0, 2, 3 };

        /// <summary>
        /// This is the starting size of the command and descriptor pools and the step by which they
        /// grow.
        /// </summary>
        protected static readonly int MaxBatchSize = 2048;
        protected static readonly int VerticesPerSprite = 4;
        protected static readonly int IndicesPerSprite = 6;

        /// <summary>
        /// Both arrays hold preallocated objects that are overwritten in place: a SpriteDesc queued
        /// in one Begin/End pair is reused in the next, so commands must not be kept past End.
        /// </summary>
        private SpriteCommand[] _SpriteCommands;
        private SpriteDesc[] _SpriteInfos;
        private BlendState _ActiveBlendState;
        private SpriteRendererEffect _ActiveEffect;
        private int _NumCommands, _NumSprites;
        private bool _IsActive;

        protected abstract VertexBuffer VertexBuffer { get; set; }
        protected abstract IndexBuffer IndexBuffer { get; set; }
        protected abstract SpriteRendererEffect DefaultEffect { get; set; }

        public Point DrawOffset { get; set; }
        public Texture CurrentTexture { get; private set; }
        public Rectangle CurrentScissorRectangle { get; private set; }
        protected GraphicsDevice Graphics { get; private set; }
        protected SpriteCommand[] SpriteCommands { get { return _SpriteCommands; } }

        protected abstract void CreateDefaultEffect();
        protected abstract void SetupBuffers();
        
        public void Begin()
        {
            Begin(BlendState.NonPremultiplied, DefaultEffect);
        }
        public void Begin(BlendState InBlendState)
        {
            Begin(InBlendState, DefaultEffect);
        }
        /// <summary>
        /// The effect is checked before the active flag, so a null effect throws
        /// ArgumentNullException even while an earlier Begin/End pair is still open.
        /// </summary>
        public void Begin(BlendState InBlendState, SpriteRendererEffect InEffect)
        {
            if (InEffect == null)
            {
                throw new ArgumentNullException(nameof(InEffect));
            }

            if (_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            _ActiveEffect = InEffect;
            _NumCommands = _NumSprites = 0;

            _IsActive = true;

            // With the tracked values reset, the first texture and the first non-null blend state
            // of each pass are always queued, but a scissor rectangle equal to Rectangle.Empty is
            // not, because it matches the reset value.
            CurrentTexture = null;
            _ActiveBlendState = null;
            CurrentScissorRectangle = Rectangle.Empty;

            SetBlendState(InBlendState);
        }
        public void SetBlendState(BlendState InBlendState)
        {
            if (!_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            // The comparison is by reference, so an equal but separate BlendState instance is
            // still queued; passing null right after Begin queues nothing, because the tracked
            // state is also null.
            if (ReferenceEquals(_ActiveBlendState, InBlendState))
            {
                return;
            }

            QueueCommand(CommandSetBlendState, InBlendState);
            _ActiveBlendState = InBlendState;
        }
        public void SetScissorRectangle(Rectangle InScissorRectangle)
        {
            if (!_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            // The comparison is by value; an unchanged rectangle adds no command.
            if (InScissorRectangle == CurrentScissorRectangle)
            {
                return;
            }

            QueueCommand(CommandSetScissorRectangle, InScissorRectangle);
            CurrentScissorRectangle = InScissorRectangle;
        }
        public void Clear(Color InColor)
        {
            if (!_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            QueueCommand(CommandClear, InColor);
        }
        public void Draw(Texture2D InTexture, Vector2 InPosition, Vector2 InSize, Vector4 InColor)
        {
            Draw(InTexture, ref InPosition, ref InSize, null, ref InColor, ref Zero, ESpriteEffectFlags.None, 0.0f, 0.0f);
        }
        public void Draw(Texture2D InTexture, Vector2 InPosition, Vector2 InSize, Vector4 InColor, Vector2 InOrigin, ESpriteEffectFlags InEffectFlags, float InRotation)
        {
            Draw(InTexture, ref InPosition, ref InSize, null, ref InColor, ref InOrigin, InEffectFlags, InRotation, 0.0f);
        }
        public void Draw(Texture2D InTexture, Vector2 InPosition, Vector2 InSize, Rectangle? InSourceRect, Vector4 InColor)
        {
            Draw(InTexture, ref InPosition, ref InSize, InSourceRect, ref InColor, ref Zero, ESpriteEffectFlags.None, 0.0f, 0.0f);
        }
        public void Draw(Texture2D InTexture, Vector2 InPosition, Vector2 InSize, Rectangle? InSourceRect, Vector4 InColor, Vector2 InOrigin, ESpriteEffectFlags InEffectFlags, float InRotation, float InLayer)
        {
            Draw(InTexture, ref InPosition, ref InSize, InSourceRect, ref InColor, ref InOrigin, InEffectFlags, InRotation, InLayer);
        }
        protected virtual void Draw(Texture2D InTexture, ref Vector2 InPosition, ref Vector2 InSize, Rectangle? InSourceRect, ref Vector4 InColor, ref Vector2 InOrigin, ESpriteEffectFlags InEffectFlags, float InRotation, float InLayer)
        {
            if (null == InTexture)
            {
                throw new ArgumentNullException(nameof(InTexture));
            }

            if (!_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            // Sprites with zero or negative alpha are dropped before any command is queued, so
            // they never cause a texture switch.
            if (InColor.W <= 0.0f)
            {
                return;
            }

            // A texture command is queued only when the texture object changes, so alternating
            // between two textures starts a new batch on every switch.
            if (!Object.ReferenceEquals(InTexture, CurrentTexture))
            {
                QueueCommand(CommandSetTexture, InTexture);
                CurrentTexture = InTexture;
            }

            QueueSprite(InTexture, ref InPosition, ref InSize, ref InSourceRect, ref InColor, ref InOrigin, InEffectFlags, InRotation);
        }

        public void End()
        {
            if (!_IsActive)
            {
                throw new InvalidOperationException(nameof(_IsActive));
            }

            // The flag is cleared before the replay; a later Begin starts a new queue, resets the
            // counters and reuses the pooled objects.
            _IsActive = false;

            RenderSprites(null);
        }

        protected SpriteRenderer(GraphicsDevice InGraphics)
        {
            if (InGraphics == null)
            {
                throw new ArgumentNullException(nameof(InGraphics));
            }

            Graphics = InGraphics;

            _SpriteCommands = new SpriteCommand[MaxBatchSize];

            _SpriteInfos = new SpriteDesc[MaxBatchSize];

            // Both abstract hooks run here, before the derived class's constructor body, so
            // overrides can rely only on Graphics and static members.
            CreateDefaultEffect();
            SetupBuffers();
            
            for (int i = 0; i < _SpriteCommands.Length; i++) _SpriteCommands[i] = new SpriteCommand();
            for (int i = 0; i < _SpriteInfos.Length; i++) _SpriteInfos[i] = new SpriteDesc();
        }
        /// <summary>
        /// Only the subclass's buffers and the default effect are disposed; an effect passed to
        /// Begin stays owned by the caller.
        /// </summary>
        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
            {
                VertexBuffer?.Dispose();
                IndexBuffer?.Dispose();
                DefaultEffect?.Dispose();
            }
        }

        protected virtual void RenderSprites(VertexBuffer InVertexBuffer)
        {
            if (_NumCommands <= 0)
            {
                return;
            }

            // Maps pixels to clip space with the origin at the viewport's top-left corner and y
            // growing downward: x runs from 0 to the width, y is 0 at the top and the height at
            // the bottom, and depth runs from 0 to 1.
            _ActiveEffect.ProjectionMatrix.SetValue(Matrix4x4.CreateOrthographicOffCenter(0.0f, Graphics.State.ViewportRectangle.Width, Graphics.State.ViewportRectangle.Height, 0.0f, 0.0f, 1.0f));

            Graphics.State.IsBlendingEnabled = true;
            Graphics.SetVertexBuffer(VertexBuffer);
            Graphics.SetIndexBuffer(IndexBuffer);

            // Batch counts consecutive draw commands not yet rendered. Example: [SetBlend, SetTex,
            // Draw, Draw, SetTex, Draw] renders commands 2 and 3 when the second SetTex arrives
            // (start 4-2=2, count 2), and command 5 after the loop (start 6-1=5, count 1).
            int Batch = 0;
            for (int i = 0; i < _NumCommands; i++)
            {
                ProcessCommand(_SpriteCommands[i], ref Batch, i);
            }

            if (Batch > 0)
            {
                RenderBatch(_ActiveEffect, _NumCommands - Batch, Batch);
            }
        }
        /// <summary>
        /// Each pass of the current technique is applied, and then the same command range is drawn.
        /// </summary>
        protected virtual void RenderBatch(Effect InEffect, int InStart, int InCount)
        {
            foreach (EffectPass Pass in InEffect.CurrentTechnique.Passes)
            {
                Pass.Apply();

                RenderBatch(InStart, InCount);
            }
        }
        /// <summary>
        /// This does nothing here; subclasses draw the draw commands in the given command range.
        /// </summary>
        protected virtual void RenderBatch(int InStart, int InCount)
        {

        }

        private void ProcessCommand(SpriteCommand InCommand, ref int InNumDraws, int InIndex)
        {
            if(InCommand.ID == CommandDraw)
            {
                InNumDraws++;
                return;
            }

            // Pending draws must be rendered before the new state is applied; otherwise they would
            // pick up the following texture, blend state, scissor rectangle or clear.
            if(InNumDraws > 0)
            {
                RenderBatch(_ActiveEffect, InIndex - InNumDraws, InNumDraws);
                InNumDraws = 0;
            }

            switch (InCommand.ID)
            {
                case CommandSetTexture:
                    _ActiveEffect.BaseColorTex.SetValue(0, InCommand.Object as Texture2D);
                    break;
                case CommandSetBlendState:
                    Graphics.State.Blend = InCommand.Object as BlendState;
                    break;
                case CommandSetScissorRectangle:
                    Graphics.State.ScissorRectangle = (Rectangle)InCommand.Object;
                    break;
                case CommandClear:
                    Graphics.Clear((Color)InCommand.Object);
                    break;
            }
        }
        private void QueueCommand(int InID, object InObject)
        {
            // The array grows by MaxBatchSize, and the new slots are filled with fresh objects
            // because queued commands are changed in place rather than allocated.
            while (_NumCommands >= _SpriteCommands.Length)
            {
                int OldSize = _SpriteCommands.Length;
                
                Array.Resize(ref _SpriteCommands, _SpriteCommands.Length + MaxBatchSize);

                for (int i = OldSize; i < _SpriteCommands.Length; i++) _SpriteCommands[i] = new SpriteCommand();
            }

            SpriteCommand Command = _SpriteCommands[_NumCommands++];
            Command.ID = InID;
            Command.Object = InObject;
        }
        private void QueueSprite(Texture2D InTexture, ref Vector2 InPosition, ref Vector2 InSize, ref Rectangle? InSourceRect, ref Vector4 InColor, ref Vector2 InOrigin, ESpriteEffectFlags InEffects, float InRotation)
        {
            while (_NumSprites >= _SpriteInfos.Length)
            {
                int OldSize = _SpriteInfos.Length;
                Array.Resize(ref _SpriteInfos, _SpriteInfos.Length + MaxBatchSize);
                for (int i = OldSize; i < _SpriteInfos.Length; i++) _SpriteInfos[i] = new SpriteDesc();
            }

            var Desc = _SpriteInfos[_NumSprites];
            _NumSprites++;

            // DrawOffset is added here, when the sprite is queued, so changing it affects only
            // sprites drawn afterwards.
            Desc.Position = new Vector2(DrawOffset.X + InPosition.X, DrawOffset.Y + InPosition.Y);
            Desc.Size = InSize;
            Desc.Color = InColor;

            // Origins become fractions of the sprite region and rectangles become texture
            // fractions. Example: with a 256x128 texture, source rect (64, 32, 32, 16) and origin
            // (16, 8), the origin becomes (0.5, 0.5) and the source rect becomes (0.25, 0.25,
            // 0.125, 0.125).
            if (InSourceRect.HasValue == false)
            {
                Desc.SourceRect = SpriteDesc.DefaultSourceRect;
                Desc.Origin = new Vector2(InOrigin.X / InTexture.Width, InOrigin.Y / InTexture.Height);
            }
            else
            {
                Desc.SourceRect = new Vector4(InSourceRect.Value.X, InSourceRect.Value.Y, InSourceRect.Value.Width, InSourceRect.Value.Height);
                // The origin is divided by the source size while that size is still in pixels, so
                // this step must come before the rectangle is normalized below.
                Desc.Origin = new Vector2(InOrigin.X / Desc.SourceRect.Z, InOrigin.Y / Desc.SourceRect.W);

                Desc.SourceRect.X /= InTexture.Width;
                Desc.SourceRect.Y /= InTexture.Height;
                Desc.SourceRect.Z /= InTexture.Width;
                Desc.SourceRect.W /= InTexture.Height;
            }

            Desc.EffectFlags = InEffects;
            Desc.Rotation = InRotation;
            
            // The draw command refers to the pooled descriptor, which the subclass reads back
            // during the replay at End.
            QueueCommand(CommandDraw, Desc);
        }
    }
}
