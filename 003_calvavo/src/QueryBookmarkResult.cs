using ZalraNia.Contract;
using ZalraNia.Services.ScriptExecutionService.Contracts;

/// <summary>
/// Bookmark request message sent from client to execute a specific query from bookmark.
/// </summary>
public class RunBookmarkQueryRequest
{
    /// <summary>
    /// The client must send exactly "queryBookmarkManager/runBookmarkQuery" for its call to reach
    /// this request type.
    /// </summary>
    public static readonly RequestStronglyTyped<RunBookmarkQueryParams, RunBookmarkQueryResponse> Type =
        RequestStronglyTyped<RunBookmarkQueryParams, RunBookmarkQueryResponse>.GetInstance("queryBookmarkManager/runBookmarkQuery");
}

public class RunBookmarkQueryParams
{
    /// <summary>
    /// URI identifying the SQL file for which to execute the query.
    /// </summary>
    public string OwnerUri
    {
        get;
        set;
    }

    public string ExecutionId
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the text that is run, kept apart from OwnerUri, which names the file.
    /// </summary>
    public string SqlQuery
    {
        get; 
        set;
    }

    /// <summary>
    /// indicate whether to execute the query without connection
    /// </summary>
    public bool ExecuteWithoutConnection
    {
        get;
        set;
    }

    /// <summary>
    /// The bookmark item and folder names are carried as given, and nothing here checks them.
    /// </summary>
    public string bookMarkItemName
    {
        get;
        set;
    }

    public string bookMarkFolderName
    {
        get;
        set;
    }
}

/// <summary>
/// Bookmark response data structure returned from server to client
/// </summary>
public class RunBookmarkQueryResponse
{
}
