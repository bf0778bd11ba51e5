/*
 * Each call opens a fresh connection from the stored string that the caller must close, and
 * planner settings are changed or reset on a connection the caller gives.
 */
using Npgsql;
using TemplateObjet;

namespace RepGestionSQL
{
	public class SqlConnectionsPool : ISqlConnectionsPoolPrimaire
	{
		private readonly string ConnectionString;

		public SqlConnectionsPool(string ConnectionString)
		{
			this.ConnectionString = ConnectionString;
		}

		public NpgsqlConnection GetConnection()
		{
			// Open throws when the server cannot be reached; the connection belongs to the caller
			// from here on.
			NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// SET takes no parameters: set_config does the same for the session.
		/// </summary>
		public void SetOptimisation(NpgsqlConnection Connection, int GeqoThreshold, int FromCollapseLimit, int JoinCollapseLimit)
		{
			// set_config takes text, hence the ToString values; false keeps them for the whole
			// session rather than only the current transaction.
			using (NpgsqlCommand cmd = SQLDirectReader.Commande(Connection,
				"SELECT set_config('geqo_threshold', @p0, false), set_config('from_collapse_limit', @p1, false), set_config('join_collapse_limit', @p2, false)",
				new object[] { GeqoThreshold.ToString(), FromCollapseLimit.ToString(), JoinCollapseLimit.ToString() }))
				cmd.ExecuteNonQuery();
		}

		public void RestaureOptimisation(NpgsqlConnection Connection)
		{
			// Brings the three settings back to their session defaults, undoing SetOptimisation.
			using (NpgsqlCommand cmd = new NpgsqlCommand("RESET geqo_threshold; RESET from_collapse_limit; RESET join_collapse_limit", Connection))
				cmd.ExecuteNonQuery();
		}
	}
}
