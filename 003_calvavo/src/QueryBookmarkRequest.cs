/*
 * Declares the request and message types for two bookmark calls. The first asks for the queries of
 * a selection in the document named by OwnerUri and is answered with a list of query strings and
 * two flags. The second sends a script text and is answered with a single ConnectFirstSQL flag.
 */
using ZalraNia.Contract;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using System.Collections.Generic;

public class QueryBookmarkRequest
{
    public static readonly RequestStronglyTyped<BookmarkQueryParams, BookmarkQueryResponse> Type =
        RequestStronglyTyped<BookmarkQueryParams, BookmarkQueryResponse>.GetInstance("queryBookmarkManager/bookmarkQuery");
}

public class DetectConnectAsStartSQLRequest
{
    public static readonly RequestStronglyTyped<DetectConnectAsStartSQLParams, DetectConnectAsStartSQLResponse> Type =
    RequestStronglyTyped<DetectConnectAsStartSQLParams, DetectConnectAsStartSQLResponse>.GetInstance("queryBookmarkManager/bookmarkQueryConnectFirstSQL");
}

public class BookmarkQueryParams
{
    public string OwnerUri { get; set; }

    public ScriptSelection Selection { get; set; }
}

public class DetectConnectAsStartSQLParams
{
    public string Script { get; set; }
    public string OwnerUri { get; set; }

    /// <summary>
    /// Both fields are set only through this constructor or the property setters; the script text
    /// is stored as given.
    /// </summary>
    public DetectConnectAsStartSQLParams(string query, string ownerURI)
    {
        Script = query;
        OwnerUri = ownerURI;
    }
}

public class DetectConnectAsStartSQLResponse
{
    public bool ConnectFirstSQL { get; set; }
    public DetectConnectAsStartSQLResponse(bool connectFirstSQL) 
    { 
        ConnectFirstSQL = connectFirstSQL;
    }
}

public class BookmarkQueryResponse
{
    /// <summary>
    /// This form sets ConnectFirstSQL false and leaves IsInvalidQuery at its default false, so only
    /// the three-argument form can report either flag.
    /// </summary>
    public BookmarkQueryResponse(List<string> queries)
    {
        Queries = queries;
        ConnectFirstSQL = false;
    }
    
    public BookmarkQueryResponse(List<string> queries, bool isInvalid, bool connectFirstSQL)
    {
        Queries = queries;
        IsInvalidQuery = isInvalid;
        ConnectFirstSQL= connectFirstSQL;
    }

    public List<string> Queries { get; set; }
    public bool IsInvalidQuery { get; set; }
    public bool ConnectFirstSQL { get; set; }
}
