/*
 * SQLReader in ContexteMetier builds one of these per query, subscribes to DatasTraitment and
 * starts it with Execute, passing its own progress as parent. Commande is also used directly by
 * SQLExecute and SetOptimisation, so every query names its values @p0, @p1 and so on.
 */
using System;
using System.Data;
using Npgsql;
using TemplateObjet;

namespace RepGestionSQL
{
	/// <summary>
	/// Runs one query on a connection that is already open and hands its whole result to
	/// DatasTraitment.
	/// </summary>
	public class SQLDirectReader : ProgressTraitment
	{
		public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);

		public event DataTraitmentEventHandler DatasTraitment;

		public readonly NpgsqlConnection SQLConnection;
		private readonly string Requete;
		private readonly object[] Valeurs;

		public SQLDirectReader(NpgsqlConnection SQLConnection, string Requete, params object[] Valeurs)
		{
			this.SQLConnection = SQLConnection;
			this.Requete = Requete;
			this.Valeurs = Valeurs;
		}

		public static NpgsqlCommand Commande(NpgsqlConnection Connection, string Requete, object[] Valeurs)
		{
			NpgsqlCommand cmd = new NpgsqlCommand(Requete, Connection);
			for (int i = 0; i < Valeurs.Length; i++)
				cmd.Parameters.AddWithValue("p" + i, Valeurs[i]);
			return cmd;
		}

		/// <summary>
		/// The data reader is disposed as soon as the handlers return, so they must read every row
		/// inside the event; with no subscriber the query still runs and its rows are dropped.
		/// </summary>
		protected override void Traitment()
		{
			using (NpgsqlCommand cmd = Commande(SQLConnection, Requete, Valeurs))
			using (NpgsqlDataReader reader = cmd.ExecuteReader())
			{
				if (DatasTraitment != null)
					DatasTraitment(this, new SQLReaderResult(reader));
			}
		}

		/// <summary>
		/// Throws when the connection was lost.
		/// </summary>
		public override void CancelCheck()
		{
			// Checks this connection first, then the parent chain set by Execute.
			if (SQLConnection.State != ConnectionState.Open)
				throw new InvalidOperationException(LoadResources.LoadPack.Translate("La connexion à la base de données est perdue"));
			base.CancelCheck();
		}
	}
}
