/*
 * Two parallel contracts for handling one mail with its folder path: Outlook interop MailItem or
 * Redemption RDOMail.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace AEPPostProcessor.Classes
{
	public interface IProcessItemsO
	{
		void ProcessItem(MailItem email, string folderPath);
	}

	public interface IProcessItemsRDO
	{
		void ProcessItem(RDOMail email, string folderPath);
	}
}
