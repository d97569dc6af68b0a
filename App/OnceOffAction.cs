/// <summary>
/// Invokes each collected action once and logs any exception, so one failing action does not stop
/// the rest, then clears the array slots it used.
/// </summary>
public class OnceOffAction : OnceOffEvent<System.Action>
{
	public void InvokeAndClear()
	{
		var calls = GetCallsAndClear(out int count);

		if(count == 0) return;
			
		for(int i = 0; i < count; i++)
		{
			try
			{
				calls[i](); // Invoke.
			}
			catch(System.Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
		}

		//Clear the list.
		System.Array.Clear(calls, 0, count);
	}
}
