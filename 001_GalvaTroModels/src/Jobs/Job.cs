/*
 * Models a named job whose in-memory delegate LiteDB skips, plus an extended form that carries an
 * operation, a user id and an argument of any type.
 */
using GalvaTro.Models.Base;
using GalvaTro.Models.Datas;
using GalvaTro.Models.Eifs;
using LiteDB;
using Newtonsoft.Json.Linq;
using System;

namespace GalvaTro.Models.Jobs
{
    public class Job : BaseDb
    {
        public string Name { get; set; }

        [BsonIgnore]
        public Action Action { get; set; }
    }


    public class JobEx : Job
    {
        public TaskOperation Operation { get; set; }

        public string UserId { get; set; }

        public object Arg { get; set; }
    }
}
