/*
 * Two mutable value types, each pairing a System.Drawing.Rectangle with a label: one holds a
 * string name, the other an HDProtocol lane direction.
 */
namespace SSMHDJobs
{
    public struct ListNamesStruct
    {
        public string _name;
        public System.Drawing.Rectangle _rect;
        public ListNamesStruct( string name, System.Drawing.Rectangle rect)
        {
            this._name = name;
            this._rect = rect;
        }
    }

    public struct ListDirectionStruct
    {
        public HDProtocol.LaneDirection _direction;
        public System.Drawing.Rectangle _rect;
        /// <summary>
        /// Being a struct, a copy carries its own fields, so editing a copy leaves the original
        /// unchanged.
        /// </summary>
        public ListDirectionStruct( HDProtocol.LaneDirection dir, System.Drawing.Rectangle rect)
        {
            this._direction = dir;
            this._rect = rect;
        }
    }
}
