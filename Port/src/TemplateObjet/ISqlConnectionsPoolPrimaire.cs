using Npgsql;

namespace TemplateObjet
{
	/// <summary>
	/// The planner settings of a connection, for the queries with many joins.
	/// </summary>
	public interface ISqlConnectionsPoolPrimaire
	{
		void SetOptimisation(NpgsqlConnection Connection, int GeqoThreshold, int FromCollapseLimit, int JoinCollapseLimit);
		void RestaureOptimisation(NpgsqlConnection Connection);
	}
}
