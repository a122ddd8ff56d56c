using System;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
	/// <summary>
	/// Represents the factory for creating a platform-dependent graphics device.
	/// </summary>
	public static class GraphicsDeviceFactory
	{
		/// <summary>
		/// Create a platform-dependent graphics device.
		/// </summary>
		/// <typeparam name="T">The device type.</typeparam>
		/// <param name="InWindow">The window.</param>
		/// <param name="InOptions">The options</param>
		/// <returns>A graphics device.</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="InvalidCastException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="System.Security.SecurityException"></exception>
		/// <exception cref="OutOfMemoryException"></exception>
		public static T Create<T>( Window InWindow, GraphicsDeviceOptions InOptions ) where T : GraphicsDevice
		{
			// Options is a struct, so only the window can be null.
			if ( InWindow == null )
			{
				throw new ArgumentNullException();
			}

			// Needs a public parameterless constructor on T; construction and context creation are
			// two separate steps.
			T graphics = Activator.CreateInstance<T>();

			// CreateContext must come before Setup, which uses Options, Window and Context.
			graphics.CreateContext( InWindow, InOptions );
			graphics.Setup();

			return graphics;
		}
	}
}
