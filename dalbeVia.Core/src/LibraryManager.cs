/*
 * Binds the static delegate fields of a LibraryMethodCollection subtype to native functions
 * through platform-specific module loading. Load<T> walks the fields by reflection. For each field
 * it tries three sources in turn: the module named by the field's LibraryAttribute, then a
 * caller-supplied module handle, then a caller-supplied resolver. The type is recorded in a static
 * set only when every delegate field resolved, and IsLoaded<T> consults that set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace dalbeVia.Core
{
	public abstract class LibraryManager
	{
		/// <summary>
		/// The set is static, so every LibraryManager instance shares it. A type is added only
		/// after all of its delegate fields were bound.
		/// </summary>
		protected static readonly HashSet<Type> LoadedTypes = new HashSet<Type>();
		/// <summary>
		/// Every delegate type derives from this base. Fields whose type does not derive from it
		/// are left untouched.
		/// </summary>
		protected static readonly Type DelegateType = typeof(MulticastDelegate);

		/// <summary>
		/// Created during type initialisation from the current platform. It is null on platforms
		/// other than Windows NT and Unix.
		/// </summary>
		public static readonly LibraryManager Default = LibraryManagerFactory.Create();

		//----------------------------------

		public abstract nint LoadModule(string InFileName);
		/// <summary>
		/// Returns zero when the symbol is not found, and Load treats a zero handle as a failed
		/// lookup.
		/// </summary>
		public abstract nint LoadMethod(nint InModule, string InProcName);

		public abstract bool FreeModule(nint InModule);

		//----------------------------------

		public static bool IsLoaded<T>() where T : LibraryMethodCollection
		{
			return LoadedTypes.Contains(typeof(T));
		}

		/// <summary>
		/// Returns true only if every delegate field of T was bound, either now or in an earlier
		/// successful call.
		/// </summary>
		public virtual bool Load<T>(nint InModule = default, Func<LibraryManager, FieldInfo, string, nint> InCustomLoadMethod = null) where T : LibraryMethodCollection
		{
			// A type that is already recorded is not rebound, even when a different InModule or
			// resolver is passed.
			if (IsLoaded<T>())
			{
				return true;
			}

			Type Type = typeof(T);
			FieldInfo[] Fields = Type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

			bool IsValid = true;
			foreach (FieldInfo Field in Fields)
			{
				if (!Field.FieldType.IsSubclassOf(DelegateType))
				{
					continue;
				}

				object[] Attributes = Field.GetCustomAttributes(typeof(LibraryAttribute), false);

				// A field without the attribute gets an empty module name, which skips the by-name
				// lookup and is passed on to the custom resolver.
				string ModuleName = Attributes?.Length > 0 ? ((LibraryAttribute)Attributes[0]).Name : string.Empty;
				nint Method = IntPtr.Zero;

				if (!string.IsNullOrEmpty(ModuleName))
				{
					// The module is loaded by name separately for each attributed field. The
					// handle is never freed here.
					nint Module = LoadModule(ModuleName);

					if (Module != IntPtr.Zero)
					{
						Method = LoadMethod(Module, Field.Name);
					}
				}

				// Fallback source, used only when the named module gave no address.
				if (Method == IntPtr.Zero && InModule != IntPtr.Zero)
				{
					Method = LoadMethod(InModule, Field.Name);
				}

				if (Method == IntPtr.Zero && InCustomLoadMethod != null)
				{
					// Last resort: the resolver receives this manager, the field and the module
					// name, and must return zero on failure.
					Method = InCustomLoadMethod(this, Field, ModuleName);
				}

				if (Method != IntPtr.Zero)
				{
					// Wraps the native address in a delegate of the field's own delegate type and
					// stores it in the static field.
					Field.SetValue(null, Marshal.GetDelegateForFunctionPointer(Method, Field.FieldType));
				}
				else
				{
					// A failure does not stop the loop, so the remaining fields are still bound. T
					// is not recorded, however, so a later Load retries every field.
					Log.Default.WriteLine("Loading Method " + Field.Name +" failed!", ELogType.Warning);
					IsValid = false;
				}
			}

			if (IsValid)
			{
				LoadedTypes.Add(Type);
			}

			return IsValid;
		}
	}
}
