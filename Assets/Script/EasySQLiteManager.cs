/*
 * Wraps the native sqlite3 library so a Unity scene can run SQL on one database file and map rows
 * to and from plain C# objects. On Awake the working path is picked for the platform, and the
 * bundled copy in StreamingAssets is copied there as the refresh setting decides. Then the
 * connection is opened. Public methods build SQL from a model's backing fields: their names give
 * the columns and the class name gives the table. Each statement goes through Prepare, step and
 * Finalize. Almost every call opens the shared connection first and closes it after;
 * ExecuteWithoutClose leaves it open so several statements share one handle.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Runtime.InteropServices;


/// <summary>
/// Needs a native library named sqlite3 that the DllImport declarations can resolve on each target
/// platform.
/// </summary>
public class EasySQLiteManager : MonoBehaviour
{

	/// <summary>
	/// When true, SQL text is logged before it runs; the typed select helpers and
	/// ExecuteWithoutClose log it as errors, the others as plain messages.
	/// </summary>
	public bool isDebug;

	public EnumAndroidPathSetting androidPathSetting;

	public EnumiOSPathSetting iosPathSetting;

	/// <summary>
	/// Used in place of iosPathSetting whenever Application.isEditor is true.
	/// </summary>
	public EnumiOSPathSetting editorPathSetting;

	public EnumRefreshSetting refreshSetting;

	/// <summary>
	/// File name only; it is joined both to StreamingAssets for the bundled copy and to the chosen
	/// writable folder for the working copy.
	/// </summary>
	public string dataBaseFileName;
	/// <summary>
	/// sqlite3 result codes compared with the results of prepare, step and finalize: OK for
	/// success, ROW when a row is ready, DONE when the statement has finished.
	/// </summary>
	const int SQLITE_OK = 0;
	const int SQLITE_ROW = 100;
	const int SQLITE_DONE = 101;
	const int SQLITE_INTEGER = 1;
	const int SQLITE_FLOAT = 2;
	const int SQLITE_TEXT = 3;
	const int SQLITE_BLOB = 4;
	const int SQLITE_NULL = 5;

	/// <summary>
	/// Marks the model property whose value identifies a row; UpdateRecord, Delete and HasRecord
	/// find it by the property name taken from the backing field and turn it into a where clause.
	/// </summary>
	[AttributeUsage (AttributeTargets.Property)]
	public class PrimaryKey : System.Attribute
	{
		public PrimaryKey ()
		{
		}


	}

	#region private field
	/// <summary>
	/// Native database handle shared by every call; valid only while isOpen is true.
	/// </summary>
	IntPtr connection;
	string dataBasePath;
	/// <summary>
	/// Bundled database inside StreamingAssets, the source CopyDatabase reads.
	/// </summary>
	string masterPath;
	/// <summary>
	/// Guards Open and Close so repeated calls neither open a second handle nor close one twice.
	/// </summary>
	bool isOpen;
	#endregion

	#region SQLite Dllimpot
	[DllImport ("sqlite3", EntryPoint = "sqlite3_open")]
	extern static int sqlite3_open (string filename, out IntPtr db);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_close")]
	extern static int sqlite3_close (IntPtr db);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_prepare_v2")]
	extern static int sqlite3_prepare_v2 (IntPtr db, string zSql, int nByte, out IntPtr ppStmpt, IntPtr pzTail);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_step")]
	extern static int sqlite3_step (IntPtr stmHandle);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_finalize")]
	extern static int sqlite3_finalize (IntPtr stmHandle);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_errmsg")]
	extern static IntPtr sqlite3_errmsg (IntPtr db);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_count")]
	extern static int sqlite3_column_count (IntPtr stmHandle);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_name")]
	extern static IntPtr sqlite3_column_name (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_type")]
	extern static int sqlite3_column_type (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_int")]
	extern static int sqlite3_column_int (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_text")]
	extern static IntPtr sqlite3_column_text (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_double")]
	extern static double sqlite3_column_double (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_blob")]
	extern static IntPtr sqlite3_column_blob (IntPtr stmHandle, int iCol);

	[DllImport ("sqlite3", EntryPoint = "sqlite3_column_bytes")]
	extern static int sqlite3_column_bytes (IntPtr stmHandle, int iCol);

	#endregion

	#region enum
	/// <summary>
	/// The IfPossible values fall back to the internal folder when CanUseSdcard returns false.
	/// </summary>
	public enum EnumAndroidPathSetting
	{
		PersistentExternalIfpossible,
		PersistentInternal,
		TemporaryCacheExternalIfpossible,
		TemporaryCacheInternal

	}

	/// <summary>
	/// Also used for the editor; TemporaryCachePath is reached through the default branch of
	/// GetDataBasePath.
	/// </summary>
	public enum EnumiOSPathSetting
	{
		StreamingAssets,
		PersistentDataPath,
		TemporaryCachePath,
	}

	/// <summary>
	/// Read by Init to decide whether an existing working copy is replaced; a missing copy is
	/// always created whatever the setting.
	/// </summary>
	public enum EnumRefreshSetting
	{
		OnlyNotExist,
		Always,
		OnlyTimeStampIsDifferent,
	}
	#endregion

	bool isConnectionOpen {
		get;
		set;
	}

	#region unity lifecycle
	void Awake ()
	{

		// Must be set before Init and Open, which read it through HasDatabaseFile and
		// sqlite3_open.
		dataBasePath = GetDataBasePath ();

		masterPath = Path.Combine (Application.streamingAssetsPath, dataBaseFileName);
		Init ();
		Open ();
	}
	#endregion

	#region core api
	/// <summary>
	/// Runs one statement that returns no rows, closing the connection on both the success and the
	/// failure path. A statement that produces a row steps to SQLITE_ROW rather than SQLITE_DONE,
	/// so it is logged as a failure and false is returned.
	/// </summary>
	public bool ExecuteNonQuery (string query)
	{
		if (isDebug)
			Debug.Log ("sql:" + query);
		
		Open ();
		if (!isOpen)
			return false;
		
		IntPtr stmHandle = Prepare (query);
		if (sqlite3_step (stmHandle) != SQLITE_DONE) {
			Debug.LogError ("Could not execute SQL statement._" + Marshal.PtrToStringAnsi (sqlite3_errmsg (connection)) + ":" + query);
			Finalize (stmHandle);
			Close ();
			return false;
		}	
		
		Finalize (stmHandle);
		Close ();
		
		return true;
	}

	public List<T> Select<T> (string sql)where T : new()
	{
		return ExecuteQuery<T> (sql);
	}

	/// <summary>
	/// Builds one INSERT with a column for each declared field of the model's runtime type, into
	/// the table named after that type.
	/// </summary>
	public void Insert<T> (T model)
	{
		FieldInfo[] fieldInfo = model.GetType ().GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);

		var keyBuilder = new StringBuilder ();
		var valueBuilder = new StringBuilder ();

		for (int i = 0; i < fieldInfo.Length; i++) {

			// Each field is expected to be an auto-property backing field named like
			// <Score>k__BackingField: IndexOf gives 6 and Substring(1, 5) yields Score, the column
			// name.
			keyBuilder.Append (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1));
			keyBuilder.Append (",");

			switch (Type.GetTypeCode (fieldInfo [i].FieldType)) {
			case TypeCode.String:
				valueBuilder.Append ("'");
				string str = (string)fieldInfo [i].GetValue (model);
				// A null string appends nothing, so it is stored as '' rather than NULL; single
				// quotes are doubled, so O'Neil becomes 'O''Neil'.
				if (str != null) {
					valueBuilder.Append (str.Replace ("'", "''"));
				} else {
					valueBuilder.Append (str);
				}
				valueBuilder.Append ("',");

				break;
			case TypeCode.Boolean:
				if ((bool)fieldInfo [i].GetValue (model)) {
					valueBuilder.Append ("1");
				} else {
					valueBuilder.Append ("0");
				}
				valueBuilder.Append (",");
				break;
			default:
				// Invariant culture keeps 1.5 as 1.5 where a comma-decimal culture would write 1,5
				// and add an extra value to the list.
				valueBuilder.Append (Convert.ToString (fieldInfo [i].GetValue (model), CultureInfo.InvariantCulture));
				valueBuilder.Append (",");
				break;
			}

		}
		keyBuilder = keyBuilder.Remove (keyBuilder.Length - 1, 1);
		valueBuilder = valueBuilder.Remove (valueBuilder.Length - 1, 1);

		// For a class Player with Name and Level this gives INSERT INTO Player(Name,Level) values
		// ('Ann',3);
		string query = "INSERT INTO " + model.GetType ().Name + "(" + keyBuilder.ToString () + ") values (" + valueBuilder.ToString () + ");";

		ExecuteNonQuery (query);
	}

	/// <summary>
	/// Writes every declared field back with SET. The where clause comes from the PrimaryKey
	/// property; when no property carries it, the statement has no where clause and applies to
	/// every row.
	/// </summary>
	public void UpdateRecord<T> (T model)
	{

		FieldInfo[] fieldInfo = model.GetType ().GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);

		string where = string.Empty;
		var valueBuilder = new StringBuilder ();
		for (int i = 0; i < fieldInfo.Length; i++) {
			TypeCode typeCode = Type.GetTypeCode (fieldInfo [i].FieldType);
			// Reads the PrimaryKey attribute from the property named between the angle brackets of
			// the field name; null when it is absent.
			Attribute attribute = System.Attribute.GetCustomAttribute (model.GetType ().GetProperty (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1)), typeof(PrimaryKey));
			switch (typeCode) {
			case TypeCode.String:
				string str = Convert.ToString (fieldInfo [i].GetValue (model)).Replace ("'", "''");
				valueBuilder.Append (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = '" + str + "',");
				// If several properties carry PrimaryKey, the last one in field order sets the
				// where clause; the Boolean branch never sets it.
				if (attribute != null) {
					where = " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = '" + str + "'";
				}
				break;
			case TypeCode.Boolean:
				if ((bool)fieldInfo [i].GetValue (model)) {
					valueBuilder.Append (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = 1,");
				} else {
					valueBuilder.Append (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = 0,");
				}

				break;
			default:
				valueBuilder.Append (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = " + Convert.ToString (fieldInfo [i].GetValue (model), CultureInfo.InvariantCulture) + ",");
				if (attribute != null) {

					where = " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = " + Convert.ToString (fieldInfo [i].GetValue (model), CultureInfo.InvariantCulture);
				}
				break;
			}
		}
		valueBuilder = valueBuilder.Remove (valueBuilder.Length - 1, 1);

		// e.g. update Player set Name = 'Ann',Level = 3 where Id = 7;
		string query = "update " + model.GetType ().Name + " set " + valueBuilder.ToString () + where + ";";

		ExecuteNonQuery (query);

	}

	/// <summary>
	/// Deletes the rows that match the model's PrimaryKey value; with no PrimaryKey property, where
	/// stays empty and every row in the table is deleted.
	/// </summary>
	public void Delete<T> (T model)
	{
		FieldInfo[] fieldInfo = model.GetType ().GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);
		
		string where = string.Empty;
		for (int i = 0; i < fieldInfo.Length; i++) {
			PrimaryKey attribute = System.Attribute.GetCustomAttribute (model.GetType ().GetProperty (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1)), typeof(PrimaryKey))as PrimaryKey;
			if (attribute != null) {
			
				if (Type.GetTypeCode (fieldInfo [i].FieldType) == TypeCode.String) {
					where = " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = '" + Convert.ToString (fieldInfo [i].GetValue (model)).Replace ("'", "''") + "'";
				} else {
					where = " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = " + Convert.ToString (fieldInfo [i].GetValue (model), CultureInfo.InvariantCulture);
				}
			}
		}
		
		
		string query = "DELETE FROM " + model.GetType ().Name + where;

		ExecuteNonQuery (query);
	}
		
	/// <summary>
	/// Target type for count and sum queries, which alias their result as mycount so ExecuteQuery
	/// matches it to this property.
	/// </summary>
	class MyCount
	{
		public MyCount ()
		{
		}


		public int mycount {
			get;
			set;
		}
	}

	#endregion

	/// <summary>
	/// Counts the rows in sqlite_master whose type is table and whose name equals T's class name.
	/// </summary>
	public bool ExistTable<T> () where T:new ()
	{
		string sql = "Select count(*) AS mycount From sqlite_master WHERE type='table' AND name='" + typeof(T).Name + "'";

		List<MyCount> my = Select<MyCount> (sql);

		// count(*) yields one row whenever the query runs, so index 0 exists; a value of 1 means
		// the table exists.
		bool isExist = my [0].mycount == 1;

		return isExist;
	}

	#region execute
	/// <summary>
	/// Returns the first column of the last row produced. It returns -1 when no row comes back or
	/// the connection cannot open, so that case looks the same as a stored -1.
	/// </summary>
	public int ExecuteSelectIntSingle (string query)
	{
		
		if (isDebug)
			Debug.LogError ("sql:" + query);
		
		Open ();
		if (!isOpen)
			return -1;
		
		IntPtr stm = Prepare (query);
		int value = -1;
		
		// Each row overwrites value, so rows holding 4 then 9 give 9.
		while (sqlite3_step (stm) == SQLITE_ROW) {
			
			value = sqlite3_column_int (stm, 0);
		}
		
		Finalize (stm);
		Close ();
		
		return value;
	}

	/// <summary>
	/// Returns null when the connection fails to open, and an empty list when no rows match.
	/// </summary>
	public List<int> ExecuteSelectInt (string query)
	{
		if (isDebug)
			Debug.LogError ("sql:" + query);

		Open ();
		if (!isOpen)
			return null;

		IntPtr stm = Prepare (query);
		List<int> values = new List<int> ();


		while (sqlite3_step (stm) == SQLITE_ROW) {

			int value = sqlite3_column_int (stm, 0);
			values.Add (value);
		}

		Finalize (stm);
		Close ();

		return values;
	}

	public List<string> ExecuteSelectString (string query)
	{
		if (isDebug)
			Debug.LogError ("sql:" + query);

		Open ();
		if (!isOpen)
			return null;

		IntPtr stm = Prepare (query);
		List<string> values = new List<string> ();


		while (sqlite3_step (stm) == SQLITE_ROW) {

			// A NULL column gives a null pointer, which PtrToStringAnsi turns into a null entry.
			string value = Marshal.PtrToStringAnsi (sqlite3_column_text (stm, 0));
			values.Add (value);
		}

		Finalize (stm);
		Close ();

		return values;
	}

	class Info
	{
		public Info ()
		{
		}


		public string name {
			get;
			set;
		}

		public string type {
			get;
			set;
		}

		public string cid {
			get;
			set;
		}

		public string notnull {
			get;
			set;
		}

		public string dflt_value {
			get;
			set;
		}

		public string pk {
			get;
			set;
		}
	}

	/// <summary>
	/// The name comparison is exact and case-sensitive.
	/// </summary>
	public bool HasColumn<T> (string columnName) where T:new ()
	{
		string sql = "PRAGMA table_info(" + typeof(T).Name + ")";

		var list = Select<Info> (sql);
		foreach (var info in list) {
			if (info.name == columnName) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// whereStr is appended as given and must carry its own keyword, e.g.
	/// Count&lt;Player&gt;("where Level &gt; 3").
	/// </summary>
	public int Count<T> (string whereStr = "")
	{
		string sql = "Select count(*) AS mycount From " + typeof(T).Name + " " + whereStr;

		List<MyCount> my = Select<MyCount> (sql);
	
		if (my.Count == 0)
			return 0;


		return my [0].mycount;
	}

	/// <summary>
	/// Inserts every model inside one BEGIN/COMMIT transaction. ExecuteWithoutClose keeps the
	/// connection open between statements, and only the final COMMIT through ExecuteNonQuery closes
	/// it.
	/// </summary>
	public void InsertAll<T> (List<T> list)
	{
	
		// Returns before BEGIN, so an empty list opens no transaction.
		if (list.Count == 0) {
			return;
		}


		// Column names come from the first element's runtime type and are reused for every
		// element.
		FieldInfo[] fieldInfo = list [0].GetType ().GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);

		StringBuilder keyBuilder = new StringBuilder ();
		foreach (var info in fieldInfo) {
			keyBuilder.Append (info.Name.Substring (1, info.Name.IndexOf (">") - 1));
			keyBuilder.Append (",");
		}
		keyBuilder = keyBuilder.Remove (keyBuilder.Length - 1, 1);

		ExecuteWithoutClose ("BEGIN;");

		StringBuilder singleModelBuilder = new StringBuilder ();
		foreach (var model in list) {
			StringBuilder valueBuilder = new StringBuilder ();
			foreach (var info in fieldInfo) {
				switch (Type.GetTypeCode (info.FieldType)) {
				case TypeCode.String:
					valueBuilder.Append ("'");
					string str = (string)info.GetValue (model);
					if (str != null) {
						valueBuilder.Append (str.Replace ("'", "''"));
					} else {
						valueBuilder.Append (str);
					}
					valueBuilder.Append ("',");

					break;
				case TypeCode.Boolean:
					if ((bool)info.GetValue (model)) {
						valueBuilder.Append ("1");
					} else {
						valueBuilder.Append ("0");
					}
					valueBuilder.Append (",");
			
					break;
				default:
					valueBuilder.Append (Convert.ToString (info.GetValue (model), CultureInfo.InvariantCulture));
					valueBuilder.Append (",");
				
					break;
				}
			}

			valueBuilder = valueBuilder.Remove (valueBuilder.Length - 1, 1);

			singleModelBuilder.Append ("(");
			singleModelBuilder.Append (valueBuilder.ToString ());
			singleModelBuilder.Append ("),");
			// Removes the comma just added, so each model is sent as its own single-row INSERT.
			singleModelBuilder = singleModelBuilder.Remove (singleModelBuilder.Length - 1, 1);
		
			ExecuteWithoutClose ("INSERT INTO "
				+ list [0].GetType ().Name
				+ "(" + keyBuilder.ToString () + ") values "
				+ singleModelBuilder.ToString () + ";");

			// Reset so the next INSERT carries only the next model's values.
			singleModelBuilder = new StringBuilder ();
		}

		ExecuteNonQuery ("COMMIT;");

	}

	public void DeleteAll<T> ()
	{
		string query = "DELETE FROM " + typeof(T).Name;
		
		ExecuteNonQuery (query);
	}

	/// <summary>
	/// fieldName and whereStr go into the SQL as given; the sum is aliased mycount so it lands in
	/// MyCount.
	/// </summary>
	public int SumField<T> (string fieldName, string whereStr = "")where T:class
	{
		string sql = "Select sum(" + fieldName + ") AS mycount From " + typeof(T).Name + " " + whereStr;

		List<MyCount> my = Select<MyCount> (sql);

		// Over no matching rows sum() returns one NULL row, which sqlite3_column_int reads as 0.
		if (my.Count == 0)
			return 0;
	
		return my [0].mycount;
	}

	/// <summary>
	/// Updates when a row with the same PrimaryKey value exists, otherwise inserts; HasRecord opens
	/// and closes its own connection before the write opens another.
	/// </summary>
	public void Put (object model)
	{
		if (HasRecord (model)) {
			UpdateRecord (model);
		} else {
			Insert (model);
		}
	}

	public void ShowColumn<T> ()  where T:new ()
	{
		string sql = "PRAGMA table_info(" + typeof(T).Name + ")";


		foreach (var info in Select<Info>(sql)) {

			Debug.Log ("info.name" + info.name + "type:" + info.type + ",notnull" + info.notnull + ",dflt_value" + info.dflt_value + ",pk" + info.pk);
		}

	}
	#endregion

	#region private
	/// <summary>
	/// True when the lookup by PrimaryKey value returns a row; without a PrimaryKey property the
	/// query selects the whole table, so any existing row makes it true.
	/// </summary>
	bool HasRecord (object model)
	{
		Open ();
		FieldInfo[] fieldInfo = model.GetType ().GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);
		
		
		string query = "Select * From " + model.GetType ().Name;
		
		for (int i = 0; i < fieldInfo.Length; i++) {
			Attribute attribute = System.Attribute.GetCustomAttribute (model.GetType ().GetProperty (fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1)), typeof(PrimaryKey));
			if (attribute != null) {
				TypeCode typeCode = Type.GetTypeCode (fieldInfo [i].FieldType);
				switch (typeCode) {
				case TypeCode.String:
					
					query += " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = '" + Convert.ToString (fieldInfo [i].GetValue (model)).Replace ("'", "''") + "';";
					break;
				default:
					query += " where " + fieldInfo [i].Name.Substring (1, fieldInfo [i].Name.IndexOf (">") - 1) + " = " + Convert.ToString (fieldInfo [i].GetValue (model), CultureInfo.InvariantCulture) + ";";
					break;
				}
			}
		}
		
		IntPtr stmHandle = Prepare (query);
		// One step is enough: SQLITE_ROW means a match exists, SQLITE_DONE means none.
		bool hasRecord = sqlite3_step (stmHandle) == SQLITE_ROW;
				
		Finalize (stmHandle);
		Close ();
		
		return hasRecord;
	}

	//execute without close
	public bool ExecuteWithoutClose (string query)
	{
		// Leaves the connection open so BEGIN, the statements after it and COMMIT share one
		// handle; closing between them would roll back the open transaction.
		if (isDebug)
			Debug.LogError ("sql:" + query);
		
		Open ();
		if (!isOpen)
			return false;
		
		IntPtr stmHandle = Prepare (query);
		if (sqlite3_step (stmHandle) != SQLITE_DONE) {
			Debug.Log ("queryerror:" + query);
			Debug.LogError ("Could not execute SQL statement._" + Marshal.PtrToStringAnsi (sqlite3_errmsg (connection)));
			Finalize (stmHandle);
			return false;
		}	
		
		Finalize (stmHandle);
		
		return true;
	}

	/// <summary>
	/// Prepares the query and reads the column names once. For each row it creates a new T and sets
	/// the backing field whose bracketed name equals each column name. Columns without a matching
	/// field are skipped; fields without a column keep their constructor values. Returns null only
	/// when the connection cannot open.
	/// </summary>
	List<T> ExecuteQuery<T> (string query)where T : new()
	{
		if (isDebug)
			Debug.Log ("sql:" + query);

		Open ();
		if (!isOpen)
			return null;
		
		IntPtr stm = Prepare (query);
		int columns = sqlite3_column_count (stm);
		
		List<T> list = new List<T> ();
		
		FieldInfo[] tItemInfoes = typeof(T).GetFields (BindingFlags.Public |
			BindingFlags.NonPublic | BindingFlags.Static |
			BindingFlags.Instance | BindingFlags.DeclaredOnly);


		var dic = new Dictionary<string, FieldInfo> ();
		for (int i = 0; i < tItemInfoes.Length; i++) {
	
			// Keyed by property name, e.g. <Level>k__BackingField is stored under Level.
			dic.Add (tItemInfoes [i].Name.Substring (1, tItemInfoes [i].Name.IndexOf (">") - 1), tItemInfoes [i]);
		}
		
		
		string[] columnNames = new string[columns];
		
		for (int i = 0; i < columns; i ++) {
			// Column names are available after prepare, before any step, so they are read once for
			// all rows.
			columnNames [i] = Marshal.PtrToStringAnsi (sqlite3_column_name (stm, i));
		}
		
		while (sqlite3_step (stm) == SQLITE_ROW) {

			T item = new T ();
			
			for (int i = 0; i < columns; i++) {
				if (!dic.ContainsKey (columnNames [i])) {
					continue;
				}

				var info = dic [columnNames [i]];
				TypeCode typeCode = Type.GetTypeCode (info.FieldType);
				
				
				switch (typeCode) {
				case TypeCode.Boolean:

					// Only 1 counts as true; 0, 2 and NULL all give false.
					if (sqlite3_column_int (stm, i) == 1) {
						
						dic [columnNames [i]].SetValue (item, true);
					} else {
						dic [columnNames [i]].SetValue (item, false);
					}
					
					break;
				case TypeCode.String:
					
					string s = Marshal.PtrToStringAnsi (sqlite3_column_text (stm, i));
					dic [columnNames [i]].SetValue (item, s);
					
					break;
				case TypeCode.Int64:
					
					// Read as text and parsed so the full 64-bit value survives, since
					// sqlite3_column_int returns 32 bits; a NULL column gives a null string, which
					// Convert.ToInt64 turns into 0.
					long lo = Convert.ToInt64 (Marshal.PtrToStringAnsi (sqlite3_column_text (stm, i)), CultureInfo.InvariantCulture);
					
					dic [columnNames [i]].SetValue (item, lo);
					
					break;
				case TypeCode.Int16:
				case TypeCode.Int32: 
					
					int m = sqlite3_column_int (stm, i);
					// ChangeType converts the int to the field's own type, so a short field
					// receives a short that SetValue accepts.
					dic [columnNames [i]].SetValue (item, Convert.ChangeType (m, typeCode));

					
					break;
				case TypeCode.Single:
					
					float f = (float)sqlite3_column_double (stm, i);
					
					dic [columnNames [i]].SetValue (item, f);
					
					break;
				case TypeCode.Double:
					
					double d = sqlite3_column_double (stm, i);
					
					dic [columnNames [i]].SetValue (item, d);
					
					break;
				default:
					
					// Fields of other types, such as DateTime or decimal, keep their default
					// value.
					Debug.LogError ("this type code not supported:" + typeCode.ToString ());
					break;
				}
				
			}
			list.Add (item);
		}
		
		
		Finalize (stm);
		Close ();
		
		return list;
	}

	/// <summary>
	/// -1 tells sqlite to read the query up to its terminator. On failure the error is logged and
	/// whatever handle sqlite wrote is still returned.
	/// </summary>
	IntPtr Prepare (string query)
	{
		IntPtr stm;
		if (sqlite3_prepare_v2 (connection, query, -1, out stm, IntPtr.Zero) != SQLITE_OK) {
			IntPtr ptChar = sqlite3_errmsg (connection);
			
			Debug.LogError (Marshal.PtrToStringAnsi (ptChar) + ":" + query);
		}
		return stm;
	}

	/// <summary>
	/// Every method that prepares a statement passes the handle here before closing the connection.
	/// </summary>
	void Finalize (IntPtr stmHandle)
	{
		if (sqlite3_finalize (stmHandle) != SQLITE_OK) {
			Debug.LogError ("Could not finalize SQL statement.");
		}
	}

	#endregion

	#region setting method

	/// <summary>
	/// Outside Android, the editor setting applies in the editor and the iOS setting everywhere
	/// else. On Android the result may depend on whether external storage is usable.
	/// </summary>
	public string GetDataBasePath ()
	{
		if (Application.platform != RuntimePlatform.Android) {
			switch (Application.isEditor ? editorPathSetting : iosPathSetting) {
			case EnumiOSPathSetting.StreamingAssets:
				return Path.Combine (Application.streamingAssetsPath, dataBaseFileName);
			case EnumiOSPathSetting.PersistentDataPath:
				return Path.Combine (Application.persistentDataPath, dataBaseFileName);
			default:
				return Path.Combine (Application.temporaryCachePath, dataBaseFileName);
			}
		}

		// Android paths come from Java calls on the current activity, so this branch runs only in
		// an Android player.
		switch (androidPathSetting) {
		case EnumAndroidPathSetting.PersistentExternalIfpossible:

			if (EasySQLiteManager.CanUseSdcard ()) {
				return Path.Combine (GetPersistentExternal (), dataBaseFileName);
			} else {
				return Path.Combine (GetPersistentInternal (), dataBaseFileName);
			}
		case EnumAndroidPathSetting.PersistentInternal:
			return Path.Combine (GetPersistentInternal (), dataBaseFileName);
		case EnumAndroidPathSetting.TemporaryCacheExternalIfpossible:

			if (EasySQLiteManager.CanUseSdcard ()) {
				return Path.Combine (GetCacheExternal (), dataBaseFileName);
			} else {
				return Path.Combine (GetCacheInternal (), dataBaseFileName);
			}

		case EnumAndroidPathSetting.TemporaryCacheInternal:
			return Path.Combine (GetCacheInternal (), dataBaseFileName);

		default:
			Debug.LogError ("pathError");
			return null;
		}
	}

	void Init ()
	{



		// A missing file is always copied, and the method returns without applying the refresh
		// setting.
		if (!HasDatabaseFile ()) {
			CopyDatabase ();
			return;
		}
		
		switch (refreshSetting) {
		case EnumRefreshSetting.Always:
			CopyDatabase ();
			break;
		case EnumRefreshSetting.OnlyNotExist:
			break;
		
		// Compares a time stamp text asset from Resources with the one saved in PlayerPrefs, and
		// copies when they differ.
		case EnumRefreshSetting.OnlyTimeStampIsDifferent:
			string newTimeStamp = string.Empty;

			TextAsset timeStampTextAsset = Resources.Load ("EnglishRPGStaticTimpStamp", typeof(TextAsset))as TextAsset;
			newTimeStamp = timeStampTextAsset.text;
			
			// With dataBaseFileName game.db the key is EasySQLiteManager_game.dbTimeStamp.
			string savedStampKey = "EasySQLiteManager_" + dataBaseFileName + "TimeStamp";
			string savedStamp = PlayerPrefs.GetString (savedStampKey, string.Empty);
			
			
			if (string.IsNullOrEmpty (savedStamp) || savedStamp != newTimeStamp) {
				CopyDatabase ();
				
				// An empty stamp is never saved, so the saved value stays empty and the database
				// is copied on every launch.
				if (!string.IsNullOrEmpty (newTimeStamp)) {
					PlayerPrefs.SetString (savedStampKey, newTimeStamp);
				}
			}
			break;
		default:
			Debug.LogError ("error refreshSetting");
			break;
		}
	}



	/// <summary>
	/// Recreates the working copy if it has vanished, then opens it. isOpen stays false on failure,
	/// and callers check it before preparing.
	/// </summary>
	void Open ()
	{
		if (isOpen)
			return;
		
		
		if (!HasDatabaseFile ())
			Init ();
		
		if (sqlite3_open (dataBasePath, out connection) != SQLITE_OK) {
			Debug.LogError ("Could not open database file:" + dataBasePath);
			
			
			return;
		}
		isOpen = true;
	}

	/// <summary>
	/// Clears isOpen even when nothing was open, so the next Open makes a fresh connection.
	/// </summary>
	void Close ()
	{
		if (isOpen)
			sqlite3_close (connection);
		isOpen = false;
	}

	/// <summary>
	/// WWW is used because on Android the StreamingAssets folder lies inside the package, where
	/// File APIs cannot read it.
	/// </summary>
	bool CopyDatabase ()
	{
		
		// With the StreamingAssets path setting the working copy is the bundled file itself, so
		// there is nothing to copy.
		if (masterPath == dataBasePath) {
			return true;
		}
		
		WWW www = new WWW (masterPath);
		
		// Spins until the read completes, blocking the calling thread.
		while (!www.isDone) {
		}
		
		
		// On error nothing is written and false is returned; Init does not check the result.
		if (string.IsNullOrEmpty (www.error)) {
			System.IO.File.WriteAllBytes (dataBasePath, www.bytes);
			return true;
		} else {
			return false;
		}
	}

	bool HasDatabaseFile ()
	{
		return System.IO.File.Exists (dataBasePath);
	}

	//static android method
	public static bool CanUseSdcard ()
	{
		
		// External storage counts as usable when Unity's persistent data path already points at
		// the app's external files folder.
		if (Application.persistentDataPath == EasySQLiteManager.GetPersistentExternal ()) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// sdcard/Android/data/xxx.xxx.xxx/files
	/// </summary>
	public static string GetPersistentExternal ()
	{
		
		// The using blocks dispose each Java reference once the path string has been read.
		using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaObject filesDir = jo.Call<AndroidJavaObject> ("getExternalFilesDir", null)) {
					return filesDir.Call<string> ("getCanonicalPath");
				}
			}
		}
	}

	/// <summary>
	/// data/data/xxx.xxx.xxx/files
	/// </summary>
	public static string GetPersistentInternal ()
	{
			
		// Same call chain as GetPersistentExternal, but through getFilesDir for the internal files
		// folder.
		using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaObject filesDir = jo.Call<AndroidJavaObject> ("getFilesDir")) {
					return filesDir.Call<string> ("getCanonicalPath");
					
				}
			}
		}
	}

	/// <summary>
	/// data/data/xxx.xxx.xxx/cache
	/// </summary>
	public static string GetCacheInternal ()
	{
		// Internal cache folder through getCacheDir.
		using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaObject filesDir = jo.Call<AndroidJavaObject> ("getCacheDir")) {
					return filesDir.Call<string> ("getCanonicalPath");
					
				}
			}
		}
	}

	/// <summary>
	/// sdcard/Android/data/xxx.xxx.xxx/cache
	/// </summary>
	public static string GetCacheExternal ()
	{
		
		// External cache folder through getExternalCacheDir.
		using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				using (AndroidJavaObject filesDir = jo.Call<AndroidJavaObject> ("getExternalCacheDir")) {
					return filesDir.Call<string> ("getCanonicalPath");
					
				}
			}
		}
	}
	#endregion
}
