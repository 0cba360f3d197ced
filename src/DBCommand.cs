/*
 * Provides provider-neutral helpers for SQL Server Compact, SQL Server and MySQL commands.
 * FillDataRow runs a query through FillDataTable and keeps only the first row. ParameterCollection
 * turns neutral Parameter objects into the matching provider parameter, choosing the provider by
 * the DatabaseEnum it was built with. End closes the connection and then empties the parameter
 * list.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Web;
using System.Data.SqlClient;


namespace Syvivik
{
    public partial class Discussions
    {
        partial class DBCommand
        {

            /// <summary>
            /// Fills a fresh DataTable and returns its first row, or null when the query returns no
            /// rows. Any later rows are dropped. The returned row still belongs to that DataTable.
            /// </summary>
            public DataRow FillDataRow(string pSql)
            {
                DataTable dt = new DataTable();
                FillDataTable(dt, pSql);

                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0];
                }
                else
                {
                    return null;
                }
            }


            //Closes connection, clears arg
            public void End()
            {
                // The connection is closed before the parameters are cleared, so the next
                // statement starts with no leftover parameters.
                SecureConnectionIsClosed();
                Parameters.Clear();
            }



            /// <summary>
            /// Holds the untyped provider command together with the enum that tells which provider
            /// type to cast it to. A mismatch between the two makes the casts throw
            /// InvalidCastException.
            /// </summary>
            public class ParameterCollection
            {
                private DatabaseEnum databaseEnum;
                private Object baseCommand;

                public ParameterCollection(DatabaseEnum pDatabaseEnum, Object pBaseCommand)
                {
                    databaseEnum = pDatabaseEnum;
                    baseCommand = pBaseCommand;
                }


                /// <summary>
                /// Copies Name, Value and Direction into a new provider parameter at call time and
                /// keeps no link back to the Parameter. Later changes to Value are not passed on.
                /// An enum value other than the three handled here adds nothing.
                /// </summary>
                public void Add(Parameter parameter)
                {
                    if (databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                    {
                        ((SqlCeCommand)baseCommand)
                            .Parameters.Add(new SqlCeParameter(parameter.Name, parameter.Value) { Direction = parameter.Direction });
                    }
                    else if (databaseEnum == DatabaseEnum.SqlServer)
                    {
                        ((SqlCommand)baseCommand)
                            .Parameters.Add(new SqlParameter(parameter.Name, parameter.Value) { Direction = parameter.Direction });
                    }
                    else if (databaseEnum == DatabaseEnum.MySQL)
                    {
                        ((MySqlCommand)baseCommand)
                            .Parameters.Add(new MySqlParameter(parameter.Name, parameter.Value) { Direction = parameter.Direction });
                    }

                }


                /// <summary>
                /// Clears the provider command's own parameter list, using the same provider
                /// dispatch as Add.
                /// </summary>
                public void Clear()
                {
                    if (databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                    {
                        ((SqlCeCommand)baseCommand).Parameters.Clear();
                    }
                    else if (databaseEnum == DatabaseEnum.SqlServer)
                    {
                        ((SqlCommand)baseCommand).Parameters.Clear();
                    }
                    else if (databaseEnum == DatabaseEnum.MySQL)
                    {
                        ((MySqlCommand)baseCommand).Parameters.Clear();
                    }

                }
            }



            public class Parameter
            {
                private string _name;
                private object _value;
                private ParameterDirection _direction;
                

                /// <summary>
                /// Input parameter with a value.
                /// </summary>
                public Parameter(string pName, Object pValue)
                {
                    _name = pName;
                    _value = pValue;
                    _direction = ParameterDirection.Input;
                }


                /// <summary>
                /// Parameter with no value and a chosen direction, for example Output or
                /// ReturnValue, whose value the provider fills in.
                /// </summary>
                public Parameter(string pName, ParameterDirection pDirection)
                {
                    _name = pName;
                    _value = null;
                    _direction = pDirection;
                }



                public string Name
                {
                    get { return _name; }
                }


                public object Value
                {
                    get { return _value; }
                    set { _value = value; }
                }


                public ParameterDirection Direction
                {
                    get { return _direction; }
                }
            }



            public enum CloseConnectionEnum
            {
                ManualClose,
                AutoClose
            }


        }
    }
}
