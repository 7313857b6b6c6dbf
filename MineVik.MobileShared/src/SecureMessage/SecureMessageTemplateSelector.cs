/*
 * Picks a cell template for each message item: items whose IsIncoming is false get the outgoing
 * cell, and all others get the incoming cell. Both templates are built once and shared by every
 * item.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.SecureMessage
{
    public class SecureMessageTemplateSelector : DataTemplateSelector
    {
        private DataTemplate incomingDataTemplate;
        private DataTemplate outgoingDataTemplate;

        public SecureMessageTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(SecureMessageIncomingCell));
            outgoingDataTemplate = new DataTemplate(typeof(SecureMessageOutgoingCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws InvalidCastException if an item is not a SecureMessageItem.
            if (!((SecureMessageItem)item).IsIncoming)
            {
                return outgoingDataTemplate;
            }
            else
            {
                return incomingDataTemplate;
            }
        }
    }
}
