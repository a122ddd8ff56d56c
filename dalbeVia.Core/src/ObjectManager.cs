using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace dalbeVia.Core
{
	/// <summary>
	/// Object manager used to create objects with all initializers attached to it.
	/// </summary>
	public static class ObjectManager
	{
		/// <summary>
		/// List of available initializers.
		/// </summary>
		private static readonly List<IObjectInitializer> Creators = new List<IObjectInitializer>();

		/// <summary>
		/// Creates an instance of the class and calls all matching constructors.
		/// </summary>
		/// <typeparam name="T">Type of the instance to create.</typeparam>
		/// <param name="InParameters">List of objects to send to matching constructors.</param>
		/// <returns>New object of this type.</returns>
		public static T CreateInstance<T>(params object[] InParameters)
		{
			return (T)CreateInstance(typeof(T), ECreateInstanceFlags.None, InParameters);
		}

		/// <summary>
		/// Creates an instance of the class and optionally calls all matching constructors.
		/// </summary>
		/// <typeparam name="T">Type of the instance to create.</typeparam>
		/// <param name="InFlags">Flags that determine how to create the object.</param>
		/// <param name="InParameters">List of objects to send to matching constructors.</param>
		/// <returns>New object of this type.</returns>
		public static T CreateInstance<T>(ECreateInstanceFlags InFlags, params object[] InParameters)
		{
			return (T)CreateInstance(typeof(T), InFlags, InParameters);
		}

		/// <summary>
		/// Creates an instance of the class and optionally calls all matching constructors.
		/// </summary>
		/// <param name="InType">Type of the instance to create.</param>
		/// <param name="InParameters">List of objects to send to matching constructors.</param>
		/// <returns>New object of this type.</returns>
		public static object CreateInstance(Type InType, params object[] InParameters)
		{
			return CreateInstance(InType, ECreateInstanceFlags.None, InParameters);
		}

		/// <summary>
		/// Creates an instance of the class and optionally calls all matching constructors.
		/// </summary>
		/// <param name="InType">Type of the instance to create.</param>
		/// <param name="InFlags">Flags that determine how to create the object.</param>
		/// <param name="InParameters">List of objects to send to matching constructors.</param>
		/// <returns>New object of this type.</returns>
		public static object CreateInstance(Type InType, ECreateInstanceFlags InFlags, params object[] InParameters)
		{
			if (InType == null || InType.IsAbstract)
			{
				return null;
			}

			// The object is made without running any constructor, so field initializers do not run
			// before the initializers.
			object NewInstance = FormatterServices.GetUninitializedObject(InType);
			if (NewInstance != null)
			{
				// Initialize it (depends on flags).
				if (!InFlags.HasFlag(ECreateInstanceFlags.NoInitializerCall))
				{
					// Initializers run in registration order and before the constructor, so the
					// constructor sees their values.
					foreach (var CurCreator in Creators)
					{
						CurCreator.InitializeObject(InType, NewInstance);
					}
				}

				// Call the constructor (depends on flags).
				if (!InFlags.HasFlag(ECreateInstanceFlags.NoConstructorCall))
				{
					CallMatchingConstructor(NewInstance, InParameters);
				}
			}

			return NewInstance;
		}

		/// <summary>
		/// Registers a new initializer.
		/// </summary>
		/// <param name="InCreator">Initializer instance to register.</param>
		public static void Register(IObjectInitializer InCreator)
		{
			if (InCreator == null)
			{
				throw new ArgumentNullException("InCreator");
			}

			// The same initializer can be registered more than once and then runs once per
			// registration.
			Creators.Add(InCreator);
		}

		/// <summary>
		/// Unregisters an initializer.
		/// </summary>
		/// <param name="InCreator">Initializer instance to unregister.</param>
		public static void Unregister(IObjectInitializer InCreator)
		{
			if (InCreator == null)
			{
				throw new ArgumentNullException("InCreator");
			}

			// Remove drops only the first registration of the instance.
			Creators.Remove(InCreator);
		}

		/// <summary>
		/// Calls the most matching constructor on the given object.
		/// </summary>
		/// <param name="InObject">Object to call the constructor on.</param>
		/// <param name="InParameters">Parameters to look for constructors and send to the constructor.</param>
		public static void CallMatchingConstructor(object InObject, object[] InParameters)
		{
			if (InObject == null)
			{
				throw new ArgumentNullException("InObject");
			}

			// Get the construct of this object.
			Type ObjectType = InObject.GetType();

			// Get the types for all the arguments.
			Type[] ConstructTypes = new Type[InParameters.Length];
			for (int Iterator = 0; Iterator < InParameters.Length; Iterator++)
			{
				// Types come from the runtime values, so a null parameter throws here and a
				// derived type must match the signature exactly.
				ConstructTypes[Iterator] = InParameters[Iterator].GetType();
			}

			// Find a matching constructor.
			const BindingFlags CFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
			var ConstructInfo = ObjectType.GetConstructor(CFlags, null, CallingConventions.Any, ConstructTypes, null);
			// Construct the object.
			if (ConstructInfo != null)
			{
				// Invokes the constructor on the existing object instead of allocating a new one.
				ConstructInfo.Invoke(InObject, InParameters);
			}
			// Print warning that no matching constructor was found on this object.
			else
			{
				// A missing constructor only logs a warning; the object is returned with just the
				// initializer values.
				Log.Default.WriteLine("No matching contructor found: " + ObjectType.Name + "(" + GetTypeNames(ConstructTypes) + ")", ELogType.Warning);
			}
		}

		private static string GetTypeNames(Type[] InTypes)
		{
			StringBuilder Builder = new StringBuilder();
			foreach (Type CurType in InTypes)
			{
				Builder.Append(CurType.Name);
				Builder.Append(", ");
			}

			if (InTypes.Length > 0)
			{
				// Removes the trailing ", " after the last name; skipped for no types so an empty
				// list stays empty.
				Builder.Remove(Builder.Length - 2, 2);
			}

			return Builder.ToString();
		}
	}
}
