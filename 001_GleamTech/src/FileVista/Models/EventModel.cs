/*
 * Holds one logged event as a mapped record: an integer Id marked as primary key, an integer Type,
 * a DateTime, and the user and description as strings.
 */
namespace GleamTech.FileVista.Models
{
    using Data;
    using System;
    using System.Data;

    public class EventModel
    {
        private int _id;
        private int _type;
        private DateTime _dateTime;
        private string _user;
        private string _description;

        [Field(Type = DbType.Int32, PrimaryKey = true)]
        public int Id
        {
            get => _id;

            set => _id = value;
        }

        [Field(Type = DbType.Int32)]
        public int Type
        {
            get => _type;

            set => _type = value;
        }

        [Field(Type = DbType.DateTime)]
        public DateTime DateTime
        {
            get => _dateTime;

            set => _dateTime = value;
        }

        /// <summary>
        /// User is limited to 50 characters and Description to 3000 by their Field sizes; the class
        /// itself does not truncate longer values.
        /// </summary>
        [Field(Type = DbType.String, Size = 50)]
        public string User
        {
            get => _user;

            set => _user = value;
        }

        [Field(Type = DbType.String, Size = 3000)]
        public string Description
        {
            get => _description;

            set => _description = value;
        }
    }
}
