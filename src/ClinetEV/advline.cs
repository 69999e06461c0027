namespace ClinetEV
{
    /// <summary>
    /// Holds one advertisement entry. All five fields are plain strings with no validation or
    /// parsing. Each field stays null until it is assigned.
    /// </summary>
    public class advline
    {
        private string _name;

        private string _keep;

        private string _txt;

        private string _type;

        private string _path;

        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string keep
        {
            get
            {
                return this._keep;
            }
            set
            {
                this._keep = value;
            }
        }

        public string txt
        {
            get
            {
                return this._txt;
            }
            set
            {
                this._txt = value;
            }
        }

        public string type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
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
