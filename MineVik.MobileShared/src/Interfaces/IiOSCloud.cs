
/*
 * Pairs an Enabled check with a call that takes a document URL.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface IiOSCloud
	{
		bool Enabled();
		void AddDocumentUrlToiCloud (string doc_url);
	}
}
