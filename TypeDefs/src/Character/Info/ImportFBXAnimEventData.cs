/*
 * Plain data for one animation event: a time and a function name.
 */
namespace TypeDefs.Character.Info
{
	public class ImportFBXAnimEventData
    {
        public double time
        {
            get;
            set;
        }

        public string functionName
        {
            get;
            set;
        }
    }
}
