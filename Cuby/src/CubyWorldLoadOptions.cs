/*
 * World load options that add one flag marking the data as encrypted.
 */
namespace Cuby;


public class CubyWorldLoadOptions: WorldLoadOptions {
	public CubyWorldLoadOptions() {
	}

	public bool IsEncrypted;
}
