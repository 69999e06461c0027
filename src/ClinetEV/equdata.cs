/*
 * Plain data holders whose public properties each read or write a private field with no checks.
 * equdata holds four strings: name, org, id and ser. sequlist bundles a code, msg, count and a
 * List of equdata. Nothing keeps count in step with data, which stays null until assigned.
 */
using System.Collections.Generic;

namespace ClinetEV
{
    public class  equdata
    {
        private string name1;

        public string name
        {
            get { return name1; }
            set { name1 = value; }
        }
        private string org1;

        public string org
        {
            get { return org1; }
            set { org1 = value; }
        }
        private string id1;

        public string id
        {
            get { return id1; }
            set { id1 = value; }
        }
        private string ser1;

        public string ser
        {
            get { return ser1; }
            set { ser1 = value; }
        }
    }
     public class sequlist
    {
        private int _code;

        public int code
        {
            get { return _code; }
            set { _code = value; }
        }
        private string _msg;

        public string msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        private int _count;

        public int count
        {
            get { return _count; }
            set { _count = value; }
        }

        /// <summary>
        /// Null on a new sequlist; App.vir reads count, not this list.
        /// </summary>
        private List<equdata> _data;

        public List<equdata> data
        {
            get { return _data; }
            set { _data = value; }
        }

    }
}
