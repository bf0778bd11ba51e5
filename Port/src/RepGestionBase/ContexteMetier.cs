using logger;
using Npgsql;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl.TypeParametre;

namespace RepGestionBase
{
	public delegate void SQLReaderTraitment(SQLReaderResult Data);
	public delegate void SQLDirectReaderTraitment(SQLDirectReader Raw);

	/// <summary>
	/// The business context of the till: its database, its user settings and its logs.
	/// </summary>
	public class ContexteMetier
	{
		public readonly SqlConnectionsPool Pool;
		public readonly ParamsUtilisateur UserParams;
		public readonly Logs Logs;
		/// <summary>
		/// The progress of the screen that runs the query, if any: its CancelCheck is called too.
		/// </summary>
		public ProgressTraitment ProgressTraitment;
		public bool IsolatedMode;
		public bool ModeEcoleCaisse;

		public ContexteMetier(string ConnectionString)
		{
			Pool = new SqlConnectionsPool(ConnectionString);
			UserParams = new ParamsUtilisateur(this);
			Logs = new Logs(this);
		}

		/// <summary>
		/// Calls Traitment once per row. Values are bound to @p0, @p1…
		/// </summary>
		public void SQLReader(string Requete, SQLReaderTraitment Traitment, params object[] Valeurs)
		{
			SQLReader(delegate(SQLDirectReader Raw)
			{
				SQLDirectReader reader = new SQLDirectReader(Raw.SQLConnection, Requete, Valeurs);
				reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult Data)
				{
					while (Data.DataReader.Read())
						Traitment(Data);
				};
				reader.Execute(ProgressTraitment);
			});
		}

		/// <summary>
		/// Hands an open connection to Traitment, and closes it afterwards.
		/// </summary>
		public void SQLReader(SQLDirectReaderTraitment Traitment)
		{
			NpgsqlConnection connection = Pool.GetConnection();
			try
			{
				Traitment(new SQLDirectReader(connection, null));
			}
			finally
			{
				connection.Close();
			}
		}

		public int SQLExecute(string Requete, params object[] Valeurs)
		{
			NpgsqlConnection connection = Pool.GetConnection();
			try
			{
				using (NpgsqlCommand cmd = SQLDirectReader.Commande(connection, Requete, Valeurs))
					return cmd.ExecuteNonQuery();
			}
			finally
			{
				connection.Close();
			}
		}
	}
}
