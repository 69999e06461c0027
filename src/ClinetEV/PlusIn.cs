namespace ClinetEV
{
    public class PlusIn
    {
        private string _filename;

        private bool _cnk;

        /// <summary>
        /// This field is public, so writes through _path or path reach the same value. Cnk starts
        /// false.
        /// </summary>
        public string _path;

        public string filename
        {
            get
            {
                return this._filename;
            }
            set
            {
                this._filename = value;
            }
        }

        public bool Cnk
        {
            get
            {
                return this._cnk;
            }
            set
            {
                this._cnk = value;
            }
        }

        public string path
        {
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
            }
        }
    }
}
