/*
 * Collects model draw requests between Begin and End, then in End uploads each newly seen model's
 * vertices and indices once into shared dynamic buffers, sorts the queue and issues instanced
 * draws. _DataOffsets records where each uploaded model's vertices and per-part indices start; it
 * survives across frames until Reset, so a model drawn again is not uploaded again. When a model
 * no longer fits, the buffers are resized and refilled from the models that are not disposed.
 * Adjacent queue entries with the same pass, material, model and part become one instanced draw.
 * Calls must follow the order Begin, Draw, End.
 */
using System.Diagnostics;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Graphics;

public abstract class ModelRenderer<T1, T2> : CoreDisposable, IModelRenderer where T1 : unmanaged, IVertexStructure where T2 : Effect
{
    /// <summary>
    /// Per-instance record of 64 bytes; the declaration maps the 4x4 matrix as four Vector4
    /// elements at byte offsets 0, 16, 32 and 48.
    /// </summary>
    public struct ModelInstance : IVertexStructure
    {
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[]
        {
            new VertexElement(VertexElementFormat.Vector4, 0),
            new VertexElement(VertexElementFormat.Vector4, 16),
            new VertexElement(VertexElementFormat.Vector4, 32),
            new VertexElement(VertexElementFormat.Vector4, 48)
        }, 64);

        VertexDeclaration IVertexStructure.VertexDeclaration => VertexDeclaration;

        public Matrix4x4 ModelMatrix;

        public ModelInstance(Matrix4x4 InModelMatrix)
        {
            ModelMatrix = InModelMatrix;
        }
    }

    /// <summary>
    /// VertexOffset is the model's first vertex in _VertexBuffer; IndexOffsets gives each part's
    /// first index in _IndexBuffer, and parts with no indices get no entry.
    /// </summary>
    public class OffsetInfo
    {
        public Dictionary<ModelPart, int> IndexOffsets;
        public int VertexOffset;

        public OffsetInfo()
        {
            IndexOffsets = new Dictionary<ModelPart, int>();
        }
    }

    /// <summary>
    /// One queued draw; Draw adds one of these for each pass of the current technique.
    /// </summary>
    public struct RenderInfo
    {
        public EffectPass Pass;
        public Material Material;
        public Model<T1> Model;
        public ModelPart Part;
        public Matrix4x4 ModelMatrix;

        public RenderInfo(EffectPass InPass, Material InMaterial, Model<T1> InModel, ModelPart InPart, Matrix4x4 InModelMatrix)
        {
            Pass = InPass;
            Material = InMaterial;
            Model = InModel;
            Part = InPart;
            ModelMatrix = InModelMatrix;
        }
    }

    /// <summary>
    /// Initial element count for both the vertex buffer and the index buffer.
    /// </summary>
    private const int INITIAL_BUFFER_SIZE = 100000;
    /// <summary>
    /// Initial capacity of the instance buffer and of _InstanceData.
    /// </summary>
    private const int INITIAL_INSTANCES = 100;

    private readonly Dictionary<Model<T1>, OffsetInfo> _DataOffsets;
    private readonly List<RenderInfo> _RenderQueue;
    /// <summary>
    /// Only read in Reset, to get T1's vertex declaration for the vertex buffer.
    /// </summary>
    private readonly T1 _VertexStructure;
    private VertexBuffer _VertexBuffer;
    private VertexBuffer _InstanceBuffer;
    private IndexBuffer _IndexBuffer;

    private ModelInstance[] _InstanceData;
    /// <summary>
    /// Next free slot in _VertexBuffer; it only grows until RebuildBuffers or Reset sets it back to
    /// 0.
    /// </summary>
    private int _VertexPosition;
    /// <summary>
    /// Next free slot in _IndexBuffer, with the same rules as _VertexPosition.
    /// </summary>
    private int _IndexPosition;

    private Stopwatch _Timer;
    private bool _IsActive;

    public GraphicsDevice Graphics { get; }
    public Camera Camera { get; }
    public T2 Effect { get; }
    public float SortTime { get; private set; }
    public int NumVertexBufferAdjustments { get; private set; }
    public int NumIndexBufferAdjustments { get; private set; }
    public int NumBufferRebuilds { get; private set; }

    /// <summary>
    /// Only marks the frame as open; it throws if Begin was already called without End.
    /// </summary>
    public void Begin()
    {
        if (_IsActive)
        {
            throw new InvalidOperationException(nameof(_IsActive));
        }

        _IsActive = true;
    }

    /// <summary>
    /// Draws every part of the model with the identity matrix.
    /// </summary>
    public void Draw(Model<T1> InModel, Material InMaterial)
    {
        Draw(InModel, InMaterial, Matrix4x4.Identity);
    }

    /// <summary>
    /// Queues each part of the model separately; a model with no parts queues nothing.
    /// </summary>
    public void Draw(Model<T1> InModel, Material InMaterial, Matrix4x4 InModelMatrix)
    {
        foreach (var model_part in InModel.Parts)
        {
            Draw(InModel, model_part, InMaterial, InModelMatrix);
        }
    }

    /// <summary>
    /// Queues the part once per pass of the current technique, so a technique with 2 passes and a
    /// model with 3 parts gives 6 entries; nothing is drawn until End.
    /// </summary>
    public void Draw(Model<T1> InModel, ModelPart InPart, Material InMaterial, Matrix4x4 InModelMatrix)
    {
        if (!_IsActive)
        {
            throw new InvalidOperationException(nameof(_IsActive));
        }
        if (InModel == null)
        {
            throw new ArgumentNullException(nameof(InModel));
        }
        if (InPart == null)
        {
            throw new ArgumentNullException(nameof(InPart));
        }
        if (InMaterial == null)
        {
            throw new ArgumentNullException(nameof(InMaterial));
        }
        // A part with no indices has nothing to draw and is not queued.
        if (InPart.Indices.Length == 0)
        {
            return;
        }

        foreach (var shader_pass in Effect.CurrentTechnique.Passes)
        {
            _RenderQueue.Add(new RenderInfo(shader_pass, InMaterial, InModel, InPart, InModelMatrix));
        }
    }

    /// <summary>
    /// Closes the frame and draws everything queued since Begin.
    /// </summary>
    public void End()
    {
        if (!_IsActive)
        {
            throw new InvalidOperationException(nameof(_IsActive));
        }

        // Must come before Render, which looks up every queued model in _DataOffsets and throws on
        // a model that was never uploaded.
        UpdateRingBuffers();
        // Sorting puts equal pass, material, model and part next to each other, so Render can
        // batch them into one instanced draw.
        SortRenderQueue();
        Render();
        _RenderQueue.Clear();
        _IsActive = false;
    }

    /// <summary>
    /// Drops every stored model, so each model is uploaded again when it is next drawn, and
    /// recreates all buffers at their initial sizes.
    /// </summary>
    public void Reset()
    {
        _DataOffsets.Clear();
        _RenderQueue.Clear();

        _VertexBuffer?.Dispose();
        _VertexBuffer = Graphics.CreateVertexBuffer(_VertexStructure.VertexDeclaration, EBufferUsage.Dynamic, INITIAL_BUFFER_SIZE);
        _InstanceBuffer?.Dispose();
        // The instance buffer is built with the new vertex buffer's pointer store and element
        // count, so it is recreated right after _VertexBuffer.
        _InstanceBuffer = Graphics.CreateVertexBuffer(ModelInstance.VertexDeclaration, EBufferUsage.Dynamic, INITIAL_INSTANCES, _VertexBuffer.VertexPointerStore, _VertexBuffer.VertexDeclaration.Elements.Length, 1);
        _IndexBuffer?.Dispose();
        _IndexBuffer = Graphics.CreateIndexBuffer(EIndexElementType.Int, EBufferUsage.Dynamic, INITIAL_BUFFER_SIZE);

        NumBufferRebuilds = 0;
        NumVertexBufferAdjustments = 0;
        NumIndexBufferAdjustments = 0;

        _InstanceData = new ModelInstance[INITIAL_INSTANCES];
        _VertexPosition = 0;
        _IndexPosition = 0;
    }

    /// <summary>
    /// Reset is called last because it reads _DataOffsets, _RenderQueue and _VertexStructure, which
    /// must already be set.
    /// </summary>
    protected ModelRenderer(GraphicsDevice InGraphics)
    {
        if (InGraphics == null)
        {
            throw new ArgumentNullException(nameof(InGraphics));
        }

        Graphics = InGraphics;
        Effect = ObjectManager.CreateInstance<T2>(InGraphics);
        Camera = new Camera(Graphics);

        _DataOffsets = new Dictionary<Model<T1>, OffsetInfo>();
        _RenderQueue = new List<RenderInfo>();
        _VertexStructure = ObjectManager.CreateInstance<T1>(ECreateInstanceFlags.AllowGeneratedConstructors);
        _Timer = new Stopwatch();

        Reset();
    }

    protected override void Dispose(bool InDisposing)
    {
        if (InDisposing)
        {
            Effect.Dispose();
            _VertexBuffer.Dispose();
            _InstanceBuffer.Dispose();
            _IndexBuffer.Dispose();
        }
    }

    /// <summary>
    /// Sums the index counts of all parts; parts with no indices add 0.
    /// </summary>
    private int GetNumModelIndices(Model<T1> InModel)
    {
        var result = 0;

        foreach (var model_part in InModel.Parts)
        {
            result += model_part.Indices.Length;
        }

        return result;
    }

    /// <summary>
    /// Semi-transparent materials sort after everything else so they are drawn last; other entries
    /// are ordered by the hash codes of pass, material, model and part so equal keys end up
    /// adjacent. When the transparency types differ but neither is Semi, the hash comparisons
    /// decide.
    /// </summary>
    private int CompareRenderInfos(RenderInfo InR1, RenderInfo InR2)
    {
        if (InR1.Material.TransparencyType != InR2.Material.TransparencyType)
        {
            if (InR1.Material.TransparencyType == ETransparencyType.Semi)
            {
                return 1;
            }

            if (InR2.Material.TransparencyType == ETransparencyType.Semi)
            {
                return -1;
            }
        }

        // Only the sign of the difference is returned, as 1 or -1.
        var diff = InR1.Pass.GetHashCode() - InR2.Pass.GetHashCode();
        if (diff != 0)
        {
            return diff >= 0 ? 1 : -1;
        }

        diff = InR1.Material.GetHashCode() - InR2.Material.GetHashCode();
        if (diff != 0)
        {
            return diff >= 0 ? 1 : -1;
        }

        diff = InR1.Model.GetHashCode() - InR2.Model.GetHashCode();
        if (diff != 0)
        {
            return diff >= 0 ? 1 : -1;
        }

        diff = InR1.Part.GetHashCode() - InR2.Part.GetHashCode();
        if (diff != 0)
        {
            return diff >= 0 ? 1 : -1;
        }

        return 0;
    }

    /// <summary>
    /// Returns false without writing when the model does not fit, for example with position 99,000,
    /// 2,000 vertices and a count of 100,000. The model must already have a _DataOffsets entry,
    /// because the offset is written into it.
    /// </summary>
    private bool AppendModelVertices(Model<T1> InModel)
    {
        if (_VertexPosition + InModel.Vertices.Length > _VertexBuffer.Count)
        {
            return false;
        }

        // Vertices are copied in whole and in order starting at _VertexPosition.
        _VertexBuffer.SetData(InModel.Vertices, 0, InModel.Vertices.Length, _VertexPosition);
        _DataOffsets[InModel].VertexOffset = _VertexPosition;
        _VertexPosition += InModel.Vertices.Length;

        NumVertexBufferAdjustments++;
        return true;
    }

    /// <summary>
    /// Checks that all parts fit before writing any of them, so a model's indices are either all
    /// stored or none are.
    /// </summary>
    private bool AppendModelIndices(Model<T1> InModel)
    {
        var num_indices = GetNumModelIndices(InModel);

        if (_IndexPosition + num_indices > _IndexBuffer.Count)
        {
            return false;
        }

        foreach (var model_part in InModel.Parts)
        {
            if (model_part.Indices.Length == 0)
            {
                continue;
            }

            // Indices are stored unchanged, relative to the model's own vertices; the draw call
            // adds VertexOffset as the base vertex.
            _IndexBuffer.SetData(model_part.Indices, 0, model_part.Indices.Length, _IndexPosition);
            _DataOffsets[InModel].IndexOffsets.Add(model_part, _IndexPosition);
            _IndexPosition += model_part.Indices.Length;

            NumIndexBufferAdjustments++;
        }

        return true;
    }

    /// <summary>
    /// New size is the vertices of the surviving models plus twice the vertices of every queue
    /// entry. Each entry counts on its own, so a model queued many times counts many times: 50,000
    /// surviving plus 3 entries of a 10,000-vertex model gives 110,000.
    /// </summary>
    private void EnlargeVertexBuffer(List<Model<T1>> InActiveModels)
    {
        var total_num_vertices = 0;
        foreach (var model in InActiveModels)
        {
            total_num_vertices += model.Vertices.Length;
        }

        var num_vertices_render_queue = 0;
        foreach (var render_info in _RenderQueue)
        {
            num_vertices_render_queue += render_info.Model.Vertices.Length;
        }

        _VertexBuffer.Resize(total_num_vertices + num_vertices_render_queue * 2);
    }

    /// <summary>
    /// Sized like the vertex buffer, but each queue entry adds the indices of all parts of its
    /// model, not only its own part.
    /// </summary>
    private void EnlargeIndexBuffer(List<Model<T1>> InActiveModels)
    {
        var total_num_indices = 0;
        foreach (var model in InActiveModels)
        {
            foreach (var model_part in model.Parts)
            {
                total_num_indices += model_part.Indices.Length;
            }
        }

        var num_indices_render_queue = 0;
        foreach (var render_info in _RenderQueue)
        {
            foreach (var model_part in render_info.Model.Parts)
            {
                num_indices_render_queue += model_part.Indices.Length;
            }
        }

        _IndexBuffer.Resize(total_num_indices + num_indices_render_queue * 2);
    }

    /// <summary>
    /// Starts both buffers from slot 0 and refills them with only the models that are not disposed,
    /// so space left by disposed models is reclaimed.
    /// </summary>
    private void RebuildBuffers()
    {
        NumBufferRebuilds++;

        _VertexPosition = 0;
        _IndexPosition = 0;

        var active_models = new List<Model<T1>>();
        foreach (var data_offset in _DataOffsets)
        {
            if (!data_offset.Key.IsDisposed)
            {
                active_models.Add(data_offset.Key);
            }
        }

        // The offsets are cleared before appending again, because the append methods write into
        // new OffsetInfo entries.
        _DataOffsets.Clear();

        EnlargeVertexBuffer(active_models);
        EnlargeIndexBuffer(active_models);

        // The append results are not checked, because the buffers were just resized to at least
        // the total size of these models.
        foreach (var model in active_models)
        {
            _DataOffsets.Add(model, new OffsetInfo());
            AppendModelVertices(model);
            AppendModelIndices(model);
        }

        // Uploads the queued models that are still missing; models that are already stored are
        // skipped there.
        UpdateRingBuffers();
    }

    /// <summary>
    /// Uploads each queued model the first time it is seen; later entries for the same model are
    /// skipped.
    /// </summary>
    private void UpdateRingBuffers()
    {
        foreach (var render_info in _RenderQueue)
        {
            if (_DataOffsets.ContainsKey(render_info.Model))
            {
                continue;
            }

            // The entry is added before the appends because they write their offsets into it.
            _DataOffsets.Add(render_info.Model, new OffsetInfo());

            // If the vertices fit but the indices do not, the vertices already written are
            // discarded by the rebuild, which sets both positions back to 0.
            if (!AppendModelVertices(render_info.Model) || !AppendModelIndices(render_info.Model))
            {
                // The rebuild ends with its own UpdateRingBuffers pass, which handles the rest of
                // the queue, so this loop stops here.
                RebuildBuffers();
                return;
            }
        }
    }

    private void SortRenderQueue()
    {
        _Timer.Restart();
        _RenderQueue.Sort(CompareRenderInfos);
        _Timer.Stop();

        // Time taken by the last sort, in milliseconds.
        SortTime = (float)_Timer.Elapsed.TotalMilliseconds;
    }

    private void Render()
    {
        if (_RenderQueue.Count <= 0)
        {
            return;
        }

        // The first entry starts the first batch, and its material and pass are applied before the
        // loop so that batch draws with the right state.
        var ri = _RenderQueue[0];
        var last_pass = ri.Pass;
        var last_material = ri.Material;
        var last_model = ri.Model;
        var last_part = ri.Part;
        var instance_counter = 0;

        Graphics.SetVertexBuffer(_VertexBuffer);
        Graphics.SetIndexBuffer(_IndexBuffer);

        last_material.Apply(ri.ModelMatrix, Camera);
        last_pass.Apply();

        for (var i = 0; i < _RenderQueue.Count; i++)
        {
            ri = _RenderQueue[i];

            if (ri.Part.Indices.Length == 0)
            {
                continue;
            }

            // A change in any part of the key ends the current batch: RenderInstances draws it,
            // applies the new state and sets the counter back to 0.
            if (ri.Pass != last_pass || ri.Material != last_material || ri.Model != last_model || ri.Part != last_part)
            {
                RenderInstances(ref ri, ref last_pass, ref last_material, ref last_model, ref last_part, ref instance_counter);
            }

            // Each entry adds its matrix as one instance of the current batch.
            _InstanceData[instance_counter++].ModelMatrix = ri.ModelMatrix;

            if (instance_counter < _InstanceData.Length)
            {
                continue;
            }

            // Doubles the array once it is full, so the next write fits; for example, the 100th
            // matrix fills 100 slots and the array grows to 200.
            Array.Resize(ref _InstanceData, _InstanceData.Length * 2);
        }

        // Draws the last batch, which no key change inside the loop has closed.
        RenderInstances(ref ri, ref last_pass, ref last_material, ref last_model, ref last_part, ref instance_counter);
    }

    /// <summary>
    /// Draws the batch for the previous key, then makes ri the new key.
    /// </summary>
    private void RenderInstances(ref RenderInfo InRI, ref EffectPass InOutLastPass, ref Material InOutLastMaterial, ref Model<T1> InOutLastModel, ref ModelPart InOutLastPart, ref int InOutInstanceCounter)
    {
        if (InOutLastPart.Indices.Length > 0)
        {
            var offset_info = _DataOffsets[InOutLastModel];

            // The instance buffer only grows, up to the largest batch so far.
            if (InOutInstanceCounter > _InstanceBuffer.Count)
            {
                _InstanceBuffer.Resize(InOutInstanceCounter);
            }

            _InstanceBuffer.SetData(_InstanceData, 0, InOutInstanceCounter);

            // Draws a triangle list starting at the part's first index, using the part's index
            // count, one instance per stored matrix and the model's first vertex as the base
            // vertex.
            Graphics.DrawInstancedPrimitives(EPrimitiveType.TriangleList, offset_info.IndexOffsets[InOutLastPart], InOutLastPart.Indices.Length, InOutInstanceCounter, offset_info.VertexOffset);
        }

        // Shader state is applied again only when the pass or material changes; a change of model
        // or part alone keeps the state. The material takes the first matrix of the new batch.
        if (InRI.Part.Indices.Length > 0 && (InRI.Pass != InOutLastPass || InRI.Material != InOutLastMaterial))
        {
            InRI.Material.Apply(InRI.ModelMatrix, Camera);
            InRI.Pass.Apply();
        }

        InOutLastPass = InRI.Pass;
        InOutLastMaterial = InRI.Material;
        InOutLastModel = InRI.Model;
        InOutLastPart = InRI.Part;
        InOutInstanceCounter = 0;
    }
}
