/*
 * Base of a networked world. It runs load and save through abstract hooks while tracking busy
 * state, caches meshes read from key-value description files, and renders every actor's mesh
 * components, optionally into a separate 3D render target that is then stretched over the screen.
 * Created sets up the content manager, the mesh cache and, on clients, the render target;
 * Destroyed releases them and, on clients, runs the Reconnect console command. Subclass work in
 * ProcessPendingTasks runs when the busy flag clears while no load or save is flagged.
 */
namespace Cuby;

using System;
using System.Numerics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

public abstract class World: NetObject {
	/// <summary>
	/// Keys read from a mesh description file; only the first MODEL value is used, while every
	/// MATERIAL value is read.
	/// </summary>
	public const string MODEL_KEY = "MODEL";
	public const string MATERIAL_KEY = "MATERIAL";

	/// <summary>
	/// Meshes cached by the description file name passed to GetMesh; failed loads are not stored,
	/// so they are retried on the next call.
	/// </summary>
	private Dictionary<string, Mesh> _Meshes;
	/// <summary>
	/// The synchronization context that was current when Created ran; subclasses read it through
	/// Context.
	/// </summary>
	private SynchronizationContext _Context;
	private ContentManager _Content;
	private RenderTarget _Target3D;
	/// <summary>
	/// Set through SetBusy; IsBusy also reports true while a load or save is flagged.
	/// </summary>
	private bool _IsBusy;

	public abstract void GetSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation);
	protected abstract Task<MemoryStream> GetStreamAsync(WorldSaveOptions InOptions);
	protected abstract void LoadData(MemoryStream InDataStream, WorldLoadOptions InOptions);
	protected abstract Task SaveDataAsync(WorldSaveOptions InOptions);

	public int NumMeshTriangles { get; private set; }
	public int NumMeshesRendered { get; private set; }
	public float MeshSortTime { get; private set; }
	public bool IsLoaded { get; private set; }
	public bool IsLoading { get; private set; }
	public bool IsSaving { get; private set; }
	public bool IsBusy { get => IsLoading || IsSaving || _IsBusy; }
	protected SynchronizationContext Context { get => _Context; }

	/// <summary>
	/// Returns the actors other than InException whose root component's bounding box meets
	/// InCollisionBox, skipping disposed actors and those without a root component. Throws if the
	/// world is not loaded.
	/// </summary>
	public List<Actor> GetIntersectingActors(BoundingBox InCollisionBox, Actor InException = null) {
		if (!IsLoaded) {
			throw new InvalidOperationException(nameof(IsLoaded));
		}
		if (InCollisionBox == null) {
			throw new ArgumentNullException(nameof(InCollisionBox));
		}
		// Iterating a copy keeps the loop independent of later changes to the actor collection.
		List<Actor> Actors = new List<Actor>(SharedCore.Actors);
		List<Actor> Result = new List<Actor>();
		foreach (var Actor in Actors) {
			if (Actor.IsDisposed || Actor == InException || Actor.RootComponent == null) {
				continue;
			}
			BoundingBox HitBox = Actor.RootComponent.GetBoundingBox();
			if (InCollisionBox.Intersects(HitBox)) {
				Result.Add(Actor);
			}
		}
		return Result;
	}

	/// <summary>
	/// Returns the bytes the subclass writes to the stream; the world is marked busy only while
	/// that stream is being produced.
	/// </summary>
	public async Task<byte[]> GetBytesAsync(WorldSaveOptions InOptions = null) {
		CheckDisposed();
		SetBusy(true);
		using (MemoryStream Stream = await GetStreamAsync(InOptions)) {
			SetBusy(false);
			// GetBuffer returns the whole backing array, which can be longer than the data, so it
			// is trimmed to Position: 100 bytes written into a 256-byte buffer yields 100 bytes.
			return await Task.Factory.StartNew(() => {
				var Data = Stream.GetBuffer();
				Array.Resize(ref Data, (int)Stream.Position);
				return Data;
			});
		}
	}

	/// <summary>
	/// Loads synchronously through LoadData, between PreLoad and PostLoad. A call made while a
	/// load, save or other busy work is running returns without loading, and IsLoaded is set only
	/// after LoadData returns.
	/// </summary>
	public void Load(MemoryStream InStream, WorldLoadOptions InOptions = null) {
		CheckDisposed();
		if (InStream == null) {
			throw new ArgumentNullException(nameof(InStream));
		}
		if (IsBusy) {
			return;
		}
		PreLoad();
		IsLoading = true;
		SetBusy(true);
		LoadData(InStream, InOptions);
		SetBusy(false);
		IsLoading = false;
		IsLoaded = true;
		PostLoad();
	}

	/// <summary>
	/// Because this method is async void, callers cannot await it and failures are only logged. The
	/// flags are cleared in finally on every path, but PostSave runs only when the save did not
	/// throw.
	/// </summary>
	public async void SaveAsync(WorldSaveOptions InOptions = null) {
		CheckDisposed();
		if (IsBusy) {
			return;
		}
		PreSave();
		IsSaving = true;
		SetBusy(true);
		try {
			await SaveDataAsync(InOptions);
		} catch (Exception Ex) {
			Log.Default.WriteLine(Ex.ToString(), ELogType.Error);
			return;
		} finally {
			IsSaving = false;
			SetBusy(false);
		}
		PostSave();
	}

	/// <summary>
	/// Returns null on non-clients, for a description with no MODEL value, or when the model file
	/// is missing or fails to load. Materials that fail to load are dropped, so with names a, b and
	/// c where b fails, the mesh gets materials a and c.
	/// </summary>
	public Mesh GetMesh(string InMeshFileName) {
		CheckDisposed();
		if (!IsClient) {
			return null;
		}
		if (_Meshes.TryGetValue(InMeshFileName, out Mesh Result)) {
			return Result;
		}
		KeyValuesFile KeyValues = KeyValuesFile.Parse(InMeshFileName);
		KeyValues.Pairs.TryGetValue(MODEL_KEY, out List<string> Model);
		string ModelName = (Model != null && Model.Count > 0) ? Model[0] : String.Empty;
		KeyValues.Pairs.TryGetValue(MATERIAL_KEY, out List<string> Materials);
		if (String.IsNullOrEmpty(ModelName)) {
			return null;
		}
		MeshData Data = new MeshData(ModelName, Materials?.ToArray());
		string ModelFileName = "Content/Models/" + Data.ModelName;
		if (!File.Exists(ModelFileName)) {
			return null;
		}
		var ModelResult = _Content.Load<PBR_Model>(ModelFileName, ModelOptions.Binary);
		if (ModelResult == null) {
			return null;
		}
		List<CubyMaterial> MaterialResult = new List<CubyMaterial>();
		if (Data.MaterialNames != null) {
			for (int i = 0; i < Data.MaterialNames.Length; i++) {
				var MaterialFileName = "Content/Materials/Meshes/" + Data.MaterialNames[i];
				var Material = CubyMaterial.FromMaterialFile(MaterialFileName, "Meshes/");
				if (Material != null) {
					MaterialResult.Add(Material);
				}
			}
		}
		Result = new Mesh(ModelResult, MaterialResult);
		_Meshes.Add(InMeshFileName, Result);
		return Result;
	}

	/// <summary>
	/// Follows UseResolution3D: when it is off the target is disposed, when none exists one is
	/// created at the configured 3D size, and otherwise the existing target is resized.
	/// </summary>
	public void UpdateTarget3D() {
		CheckDisposed();
		if (!SharedCore.Config.UseResolution3D) {
			_Target3D?.Dispose();
			_Target3D = null;
			return;
		}
		if (_Target3D == null) {
			_Target3D = GameCore.Instance.Graphics.CreateRenderTarget(ESurfaceFormat.Color, EDepthFormat.Depth16, (int)SharedCore.Config.ScreenWidth3D, (int)SharedCore.Config.ScreenHeight3D, false);
			return;
		}
		_Target3D.Resize((int)SharedCore.Config.ScreenWidth3D, (int)SharedCore.Config.ScreenHeight3D);
	}

	/// <summary>
	/// Skips drawing when there is no player or its render mode is negative. The render mode picks
	/// the effect technique, clamped to the available range: mode 5 with three techniques uses
	/// index 2. A mode above 0 is also passed to mesh rendering as a technique override.
	/// </summary>
	public void Render(float InDeltaTime) {
		CheckDisposed();
		if (GameCore.Player == null || GameCore.Player.RenderMode < 0) {
			return;
		}
		bool UseResolution3D = SharedCore.Config.UseResolution3D && _Target3D != null;
		if (UseResolution3D) {
			GameCore.Instance.Graphics.SetRenderTarget(_Target3D);
			// The 3D target is cleared before any mesh is drawn into it.
			GameCore.Instance.Graphics.Clear(Color.CornflowerBlue, EClearFlags.Color | EClearFlags.Depth | EClearFlags.Stencil);
		}
		PBR_Effect Effect = GameCore.ModelRenderer.Effect;
		Effect.CurrentTechnique = Effect.Techniques[MathHelper.Clamp(GameCore.Player.RenderMode, 0, Effect.Techniques.Count - 1)];
		PreRenderMeshes(InDeltaTime);
		RenderMeshes(InDeltaTime, GameCore.Player.RenderMode > 0);
		PostRenderMeshes(InDeltaTime);
		if (UseResolution3D) {
			// Back on the default target, the 3D image is drawn at full screen size and flipped
			// vertically.
			GameCore.Instance.Graphics.SetRenderTarget(null);
			GameCore.SpriteRenderer.Begin();
			GameCore.SpriteRenderer.Draw(_Target3D.Texture, Vector2.Zero, new Vector2(GameCore.Instance.Graphics.Width, GameCore.Instance.Graphics.Height), Vector4.One, Vector2.Zero, ESpriteEffectFlags.FlipVertically, 0.0f);
			GameCore.SpriteRenderer.End();
		}
	}

	protected World() {
	}

	protected override void Created() {
		_Context = SynchronizationContext.Current;
		_Content = new ContentManager();
		// The graphics device is registered only when one exists, so content setup runs even
		// without graphics.
		if (GameCore.Instance?.Graphics != null) {
			_Content.RegisterDevice(GameCore.Instance.Graphics);
		}
		_Meshes = new Dictionary<string, Mesh>();
		if (IsClient) {
			UpdateTarget3D();
			JoinForm.Instance?.OnWorldCreated();
		}
	}

	/// <summary>
	/// Meshes are disposed on every side, but the content manager and render target only on
	/// clients.
	/// </summary>
	protected override void Destroyed() {
		if (IsClient) {
			_Content?.Dispose();
			_Target3D?.Dispose();
		}
		foreach (var Mesh in _Meshes) {
			Mesh.Value.Dispose();
		}
		_Meshes.Clear();
		if (IsClient) {
			GameConsole.Execute("Reconnect", false);
		}
	}

	protected virtual void ProcessPendingTasks() {
	}

	protected virtual void PreLoad() {
	}

	protected virtual void PostLoad() {
	}

	protected virtual void PreSave() {
	}

	protected virtual void PostSave() {
	}

	protected virtual void PreRenderMeshes(float InDeltaTime) {
	}

	protected virtual void PostRenderMeshes(float InDeltaTime) {
	}

	/// <summary>
	/// Acts only when the value changes; ProcessPendingTasks runs when the world becomes idle with
	/// no load or save flagged.
	/// </summary>
	protected void SetBusy(bool InIsBusy) {
		if (_IsBusy == InIsBusy) {
			return;
		}
		_IsBusy = InIsBusy;
		if (!IsBusy) {
			ProcessPendingTasks();
		}
	}

	/// <summary>
	/// Draws every mesh component of every actor between one Begin and End on the model renderer,
	/// with the components adding to the triangle and mesh counts.
	/// </summary>
	private void RenderMeshes(float InDeltaTime, bool InOverrideTechnique) {
		PBR_ModelRenderer Renderer = GameCore.ModelRenderer;
		Renderer.Begin();
		int NumTriangles = 0;
		int NumMeshes = 0;
		foreach (var Actor in SharedCore.Actors) {
			foreach (var Component in Actor.Components) {
				if (Component is MeshComponent MC) {
					MC.Render(InDeltaTime, InOverrideTechnique, ref NumTriangles, ref NumMeshes);
				}
			}
		}
		Renderer.End();
		// Stats come from the last frame rendered; NumTriangles counts what MeshComponent reports.
		MeshSortTime = Renderer.SortTime;
		NumMeshTriangles = NumTriangles;
		NumMeshesRendered = NumMeshes;
	}
}
