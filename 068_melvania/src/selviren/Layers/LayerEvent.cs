/*
 * Holds a multicast handler for layer changes and calls it synchronously with the changed layer;
 * subscribing and unsubscribing need no lock.
 */
namespace melvania.lib.Layers
{
	// this can be used to have an event that is sent when we change a Layer
	public class LayerEvent
	{
		private LayerEventHandler ne;
		public LayerEvent()
		{
		}
		public event LayerEventHandler Value
		{
			add {
				LayerEventHandler ElemEntry;
				LayerEventHandler capturedValue;
				// Retries when another thread replaced the delegate between the read and the
				// CompareExchange, so concurrent subscriptions are not lost.
				do {
					capturedValue = ne;
		   			ElemEntry = (LayerEventHandler)System.Delegate.Combine (capturedValue, value);
				}
	            while (capturedValue != System.Threading.Interlocked.CompareExchange(ref ne, ElemEntry, capturedValue));
			}
			remove {
				LayerEventHandler ElemEntry;
				LayerEventHandler capturedValue;
				do {
					capturedValue = ne;
					ElemEntry = (LayerEventHandler)System.Delegate.Remove(capturedValue, value);
				}
				while (capturedValue != System.Threading.Interlocked.CompareExchange(ref ne, ElemEntry, capturedValue));

			}
		}
		public void SignalEvent(ILayer val)
		{
			if (ne != null)
				ne(val);
		}
	}
}
