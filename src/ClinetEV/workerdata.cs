/*
 * Plain data holders of the same shape as equdata and sequlist. workerdata holds name, org,
 * Position, orgname, ser and photo as strings and id as an int. workerlist bundles a code, msg,
 * count and a List of workerdata. Each property only reads or writes its private field, with no
 * validation.
 */
using System.Collections.Generic;

namespace ClinetEV
{
    public class workerdata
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
        private string Position1;

        public string Position
        {
            get { return Position1; }
            set { Position1 = value; }
        }
        /// <summary>
        /// Unlike equdata.id this id is an int, so an unset value reads as 0, not null.
        /// </summary>
        private int id1;

        public int id
        {
            get { return id1; }
            set { id1 = value; }
        }
        private string orgname1;

        public string orgname
        {
            get { return orgname1; }
            set { orgname1 = value; }
        }
        private string ser1;

        public string ser
        {
            get { return ser1; }
            set { ser1 = value; }
        }
        private string photo1;

        public string photo
        {
            get { return photo1; }
            set { photo1 = value; }
        }
    }
    public class workerlist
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
        /// Starts null, and count is never updated from its size.
        /// </summary>
        private List<workerdata> _data;

        public List<workerdata> data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
