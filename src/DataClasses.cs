/*
 * Maps the EmailReport database for LINQ to SQL. The context class exposes the EmailBase and
 * ReportTo tables, and each entity class binds its properties to columns through attributes. When
 * the table properties are queried, the context's connection runs the query and turns each row
 * into one of these classes by writing the private fields named in each Storage setting.
 */
namespace EmailSend
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="EmailReport")]
	public class DataClassesDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Shared by the first three constructors, so every context built through them uses this
		/// one attribute mapping source instead of making its own.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// Takes its connection string from application settings, whose default value points at the
		/// EmailReport catalog on the local server with integrated security.
		/// </summary>
		public DataClassesDataContext() : 
				base(global::EmailSend.Properties.Settings.Default.EmailReportConnectionString, mappingSource)
		{
		}
		
		public DataClassesDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public DataClassesDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// The parameter hides the static field, so this overload and the next one use the caller's
		/// mapping source instead of the shared one.
		/// </summary>
		public DataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public DataClassesDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Each read returns the context's table for the type; no query runs until it is enumerated
		/// or a method such as First is called.
		/// </summary>
		public System.Data.Linq.Table<EmailBase> EmailBases
		{
			get
			{
				return this.GetTable<EmailBase>();
			}
		}
		
		public System.Data.Linq.Table<ReportTo> ReportTos
		{
			get
			{
				return this.GetTable<ReportTo>();
			}
		}
	}
	
	/// <summary>
	/// A row holds an SMTP host and the user name and password used to sign in to it.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.EmailBase")]
	public class EmailBase
	{
		
		private string _EmailUsername;
		
		private string _EmailPwd;
		
		private string _SMTPServer;
		
		public EmailBase()
		{
		}
		
		/// <summary>
		/// Storage lets LINQ to SQL fill the field directly when it loads a row, so the setter is
		/// skipped.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmailUsername", DbType="NVarChar(50)")]
		public string EmailUsername
		{
			get
			{
				return this._EmailUsername;
			}
			set
			{
				if ((this._EmailUsername != value))
				{
					this._EmailUsername = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmailPwd", DbType="NVarChar(50)")]
		public string EmailPwd
		{
			get
			{
				return this._EmailPwd;
			}
			set
			{
				if ((this._EmailPwd != value))
				{
					this._EmailPwd = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SMTPServer", DbType="NVarChar(50)")]
		public string SMTPServer
		{
			get
			{
				return this._SMTPServer;
			}
			set
			{
				if ((this._SMTPServer != value))
				{
					this._SMTPServer = value;
				}
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ReportTo")]
	public class ReportTo
	{
		
		private string _EmailAddress;
		
		public ReportTo()
		{
		}
		
		/// <summary>
		/// Each row is one recipient address of up to 100 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmailAddress", DbType="NVarChar(100)")]
		public string EmailAddress
		{
			get
			{
				return this._EmailAddress;
			}
			set
			{
				if ((this._EmailAddress != value))
				{
					this._EmailAddress = value;
				}
			}
		}
	}

}
