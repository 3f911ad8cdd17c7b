/*
 * Holds the process-wide environment that points at the SQLite database. Each constructed instance
 * is published as Instance, and LoadDB builds a fresh WPCDatabase context for a file path and
 * stores it in the inherited field that Database casts back.
 */
using libInterfaces.Model;
using libWPC.Data;
using Microsoft.EntityFrameworkCore;

namespace libWPC.Model
{
	internal class WPCEnv : DorvatorEnv
	{
		// Singleton.
		private static WPCEnv _instance;
		public static WPCEnv Instance => _instance;

        public WPCDatabase Database
        {
            get => (WPCDatabase)_database;
            set => _database = value;
        }

		public WPCEnv() : base()
		{
			_instance = this;
		}

		public void LoadDB(string filePath)
		{
            DbContextOptionsBuilder<WPCDatabase> options = new DbContextOptionsBuilder<WPCDatabase>();
            // A path such as data/wpc.db becomes the connection string "Data Source=data/wpc.db".
            options.UseSqlite("Data Source=" + filePath);
            _database = new WPCDatabase(options.Options);
		}
	}
}
