/*
 * Keeps chat history in a SQLite file with one table, ChatMessage. Each method opens its own
 * connection from the stored connection string and disposes it after the command. The constructor
 * creates the table if it is missing. Add inserts a raw packet with its sender account and time.
 * GetMesCountPage reads pages newest first and attaches the account's total row count to every
 * row.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 聊天记录数据库（SQLite）
    /// </summary>
    public class ChatMessagesDAL
    {
        private string m_ConnectionString; //数据库连接

        /// <summary>
        /// 构造函数：打开数据库文件，没有表时建表
        /// </summary>
        public ChatMessagesDAL(string dbFile)
        {
            // The builder produces a "Data Source=..." string with the path quoted as needed.
            m_ConnectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
            using (SqliteConnection connection = Open())
            {
                SqliteCommand command = connection.CreateCommand();
                // The AUTOINCREMENT ID follows insertion order, and pages are ordered by it rather
                // than by SendTime.
                command.CommandText = "CREATE TABLE IF NOT EXISTS ChatMessage (ID INTEGER PRIMARY KEY AUTOINCREMENT, "
                    + "Account INTEGER NOT NULL, SendTime TEXT NOT NULL, Message BLOB NOT NULL)";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 保存一条记录
        /// </summary>
        public void Add(ChatMessageModel message)
        {
            using (SqliteConnection connection = Open())
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "INSERT INTO ChatMessage (Account, SendTime, Message) VALUES (@Account, @SendTime, @Message)";
                command.Parameters.AddWithValue("@Account", message.Account);
                // The provider stores the DateTime as TEXT; GetMesCountPage reads it back with
                // GetDateTime.
                command.Parameters.AddWithValue("@SendTime", message.SendTime);
                command.Parameters.AddWithValue("@Message", message.Message);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 分页查询：第0页是最新的pageSize条，第1页是之前的，依次类推；每页由新到旧
        /// </summary>
        public List<ChatMessageModel> GetMesCountPage(int page, int pageSize, uint account)
        {
            List<ChatMessageModel> list = new List<ChatMessageModel>();
            using (SqliteConnection connection = Open())
            {
                SqliteCommand command = connection.CreateCommand();
                // The correlated COUNT repeats on every row, so the caller gets the total without
                // a second query. An empty page returns an empty list and therefore no count.
                command.CommandText = "SELECT Account, SendTime, Message, "
                    + "(SELECT COUNT(*) FROM ChatMessage WHERE Account = @Account) FROM ChatMessage "
                    + "WHERE Account = @Account ORDER BY ID DESC LIMIT @PageSize OFFSET @Offset";
                command.Parameters.AddWithValue("@Account", account);
                command.Parameters.AddWithValue("@PageSize", pageSize);
                // For page 2 with pageSize 10, the offset is 20, so the 21st to 30th newest rows
                // are returned.
                command.Parameters.AddWithValue("@Offset", page * pageSize);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new ChatMessageModel
                        {
                            Account = (uint)reader.GetInt64(0),
                            SendTime = reader.GetDateTime(1),
                            Message = (byte[])reader[2],
                            SumCount = reader.GetInt32(3)
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        private SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(m_ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
