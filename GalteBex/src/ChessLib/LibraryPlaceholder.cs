/*
 * Declares an empty public class with only a do-nothing constructor.
 */
namespace ChessLib
{
	public class LibraryPlaceholder
	{
		public LibraryPlaceholder()
		{
		}
	}
}
