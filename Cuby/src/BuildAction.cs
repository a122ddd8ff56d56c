using System;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;

namespace Cuby;

/// <summary>
/// Build mode action.
/// </summary>
public class BuildAction
{
	/// <summary>
	/// Action name.
	/// </summary>
	public string Name { get; }

	/// <summary>
	/// Execute build mode action.
	/// </summary>
	public Action<NetBuffer> Action { get; }

	/// <summary>
	/// If true, the action should be executed on a client.
	/// </summary>
	public bool ExecuteOnClient { get; }

	/// <summary>
	/// Texture reference.
	/// </summary>
	public Texture2D Texture { get; private set; }

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InName"> Action name. </param>
	/// <param name="InAction"> Action reference. </param>
	/// <param name="InExecuteOnClient"> If true, the action should be executed on a client. </param>
	public BuildAction(string InName, Action<NetBuffer> InAction, bool InExecuteOnClient = false)
	{
		// Name is part of the texture path loaded later, so it cannot be null.
		if (InName == null)
		{
			throw new ArgumentNullException(nameof(InName));
		}

		if (InAction == null)
		{
			throw new ArgumentNullException(nameof(InAction));
		}

		Name = InName;
		Action = InAction;
		ExecuteOnClient = InExecuteOnClient;
	}

	/// <summary>
	/// Load build mode content.
	/// </summary>
	/// <param name="InContent"> Content manager reference. </param>
	public virtual void LoadContent(ContentManager InContent)
	{
		const string baseDir = "Content/Textures/";
		// The texture file name comes from the action name, for example BuildAction_Fill.png.
		Texture = InContent.Load<Texture2D>($"{baseDir}Forms/BuildAction_{Name}.png");
	}

	/// <summary>
	/// Unload build mode content.
	/// </summary>
	/// <param name="InContent"> Content manager reference. </param>
	public virtual void UnloadContent(ContentManager InContent) => Texture?.Dispose();
}
