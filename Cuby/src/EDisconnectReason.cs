/*
 * Reasons a connection ended, with fixed integer values from 0 (User) to 14 (Kicked), so a stored
 * or sent code maps to one reason.
 */
namespace Cuby;


public enum EDisconnectReason: int {
	User = 0,
	WrongVersion = 1,
	NoGuests = 2,
	MasterConnection = 3,
	MasterDenied = 4,
	NoPlayerSlot = 5,
	NoSpectatorSlot = 6,
	WorldTransferCancelled = 7,
	InvalidGuestName = 8,
	InvalidCredentials = 9,
	AlreadyConnected = 10,
	ServiceOffline = 11,
	InvalidServiceResponse = 12,
	InvalidWorld = 13,
	Kicked = 14
}
