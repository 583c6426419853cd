/*
 * Plain data for one imported animation clip: its name, start and end values, whether it loops,
 * and the events placed on it.
 */
using System.Collections.Generic;

namespace TypeDefs.Character.Info
{
	public class ImportFBXAnimClipData
	{
	    public string name
	    {
	        get;
	        set;
	    }

	    public int start
	    {
	        get;
	        set;
	    }
	    
	    public int end
	    {
	        get;
	        set;
	    }
	    
	    public bool loop 
	    {
	        get;
	        set;
	    }
	    
	    public List<ImportFBXAnimEventData> events
	    {
	        get;
	        set;
	    }
	}
}
