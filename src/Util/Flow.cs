/*
 * Counts Pass calls up to a set number while collecting optional key-value pairs, then calls the
 * completion callback once with them.
 */
using System.Collections;

namespace Util
{

/// <summary>
/// Flow.
/// </summary>
public class Flow
{
	// ------------------------------------
	public delegate void onComplete(Hashtable h=null);

	// ------------------------------------
	private int				nWaits;
	private int				nCounter;
	private	Hashtable		hArg;
	private onComplete		callback;

	// ------------------------------------
	public Flow(int nW, onComplete callback)
	{
		Setup(nW, callback);
	}

	public void Setup(int nW, onComplete callback)
	{
		nWaits			=nW;
		nCounter		=0;
		this.callback	=callback;
		hArg			=new Hashtable();
	}

	public void Pass(string key=null, string value=null)
	{
		nCounter++;
		if(key!=null && value!=null) {
			// Hashtable.Add throws on a repeated key, so each key can be passed once per round.
			hArg.Add(key, value);
        }

		// Only the Pass that makes the counter equal nWaits fires. The callback is then dropped,
		// so later passes do nothing until Setup runs again.
		if(IsFinish()==true && callback!=null) {
			callback(hArg);
			callback =null;
			hArg 	 =new Hashtable();
		}
	}

	public bool IsFinish()
	{
		return nCounter==nWaits;
	}
};
}
