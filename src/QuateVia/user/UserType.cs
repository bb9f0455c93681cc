/*
 * User roles stored as a byte, with explicit values from 0 (PARENT) to 5 (IT_SUPPORT).
 */
namespace QuateVia.user
{
	public enum UserType : byte
	{
		PARENT = 0,
		TEACHER = 1,
		COORDINATOR = 2,
		SCIENTIST = 3,
		TOP_COORD = 4,
        IT_SUPPORT = 5,
    }
}
