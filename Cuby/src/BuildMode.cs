using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;

namespace Cuby;

/// <summary>
/// Build mode.
/// </summary>
public abstract class BuildMode
{
	/// <summary>
	/// Mode name.
	/// </summary>
	public abstract string Name { get; }

	/// <summary>
	/// List of mode actions.
	/// </summary>
	public ReadOnlyCollection<BuildAction> Actions { get; private set; }

	/// <summary>
	/// Texture reference.
	/// </summary>
	public Texture2D Texture { get; private set; }

	/// <summary>
	/// Subclasses change this list only through AddBuildAction and ClearActions; outside code sees
	/// it through the read-only Actions view.
	/// </summary>
	private List<BuildAction> _ActionList;

	/// <summary>
	/// Block launcher reference.
	/// </summary>
	protected BlockLauncher Launcher { get; }

	/// <summary>
	/// Load build mode content.
	/// </summary>
	/// <param name="InContent"> Content manager reference. </param>
	public virtual void LoadContent(ContentManager InContent)
	{
		const string baseDir = "Content/Textures/";
		// The texture file name comes from the mode Name, for example BuildMode_Add.png.
		Texture = InContent.Load<Texture2D>($"{baseDir}Forms/BuildMode_{Name}.png");
	}

	/// <summary>
	/// Unload build mode content.
	/// </summary>
	/// <param name="InContent"> Content manager reference. </param>
	public virtual void UnloadContent(ContentManager InContent) => Texture?.Dispose();

	/// <summary>
	/// Perform a build mode tick.
	/// </summary>
	/// <param name="InDeltaTime"> Time elapsed since last frame. </param>
	public virtual void Tick(float InDeltaTime)
	{
	}

	/// <summary>
	/// Called when build mode is selected.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	public virtual void OnSelected(Player InPlayer)
	{
	}

	/// <summary>
	/// Called when build mode is unselected.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	public virtual void OnUnselected(Player InPlayer)
	{
	}

	/// <summary>
	/// Get selection net buffer.
	/// </summary>
	public virtual NetBuffer GetSelectionBuffer() => null;

	/// <summary>
	/// Called when build button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be created. </returns>
	public virtual bool BuildBlock(Player InPlayer) => true;

	/// <summary>
	/// Called when destroy button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be destroyed. </returns>
	public virtual bool DestroyBlock(Player InPlayer) => true;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	protected BuildMode(BlockLauncher InLauncher)
	{
		if (InLauncher == null)
		{
			throw new ArgumentNullException(nameof(InLauncher));
		}

		// Launcher and the list must both be set before SetupActions runs, because overrides read
		// Launcher and add to the list.
		_ActionList = new List<BuildAction>();

		Launcher = InLauncher;
		Actions = _ActionList.AsReadOnly();
		// This is a virtual call from the constructor, so an override runs before the subclass
		// constructor body. Fields set there are still null at that point.
		SetupActions();
	}

	/// <summary>
	/// Setup build actions.
	/// </summary>
	protected virtual void SetupActions()
	{
	}

	/// <summary>
	/// Add build mode action.
	/// </summary>
	/// <param name="InAction"> Action reference. </param>
	protected void AddBuildAction(BuildAction InAction) => _ActionList.Add(InAction);

	/// <summary>
	/// Clear build mode action list.
	/// </summary>
	protected void ClearActions() => _ActionList.Clear();
}
