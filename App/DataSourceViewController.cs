/*
 * Base for controllers that browse a remote data source through a menu with bread crumb
 * navigation. Its state is static, so each closed type for a given T shares one stack, listing and
 * token among all its instances. The constructor resets that shared state, subscribes to crumb
 * clicks, syncs SignedIn from the API and then calls Startup. AdvanceMenuAsync loads one menu
 * level and, on success, pushes a crumb whose action replays that same load. PopBreadCrumb and
 * ApplyBreadCrumb navigate by re-running a crumb's action. A token makes sure that only the newest
 * load applies its result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

public abstract class DataSourceViewController<T> : IDisposable, IDataSourceViewController where T : IBasicApi
{
    public static IImportBreadCrumb BreadCrumb { get; private set; }
    public static T Api { get; private set; }

    protected abstract void Startup();
            
    /// <summary>
    /// Top of the stack is the current level. Each entry replays the load that produced it, so
    /// invoking an entry pushes a fresh copy of itself once that load finishes.
    /// </summary>
    protected static readonly System.Collections.Generic.Stack<NamedAction> BreadCrumbStack = new System.Collections.Generic.Stack<NamedAction>();

    public event Action OnBreadCrumbed = () => { }; 

    protected static readonly EventfulValue<bool> SignedIn = new EventfulValue<bool>(false);
    
    protected static readonly EventfulList<Importable> CurrentImportables = new EventfulList<Importable>();
    EventfulValue<bool> IDataSourceViewController.SignedIn => SignedIn;
    EventfulList<Importable> IDataSourceViewController.CurrentImportables => CurrentImportables;
    
    protected static readonly System.Collections.Generic.HashSet<string> CurrentlyLoadingFiles = new System.Collections.Generic.HashSet<string>();

    private static Action _preLoadAction;
    private static Action _postLoadAction;
    /// <summary>
    /// A new object is stored here for each load, and a load compares against it by reference to
    /// tell whether it is still the latest one.
    /// </summary>
    private static object _menuStateToken;

    public DataSourceViewController(IImportBreadCrumb breadCrumb, T basicApi)
    {
        // The fields are static, so the previous controller's listing, loading set and hooks are
        // cleared below. BreadCrumbStack is not cleared here.
        BreadCrumb = breadCrumb;
        Api = basicApi;
        
        CurrentImportables.Clear();
        CurrentlyLoadingFiles.Clear();

        SetPreAndPostLoadingAction(null, null);
        _menuStateToken = null;

        // Subscribed before UpdateBreadCrumb and Startup, so clicks on crumbs shown during startup
        // already reach PopBreadCrumb.
        BreadCrumb.OnPartClicked += PopBreadCrumb;
        SignedIn.Value = Api.Authenticated;
        
        UpdateBreadCrumb();
        
        Startup();
    }

    public virtual void Dispose()
    {
        // Must unsubscribe before BreadCrumb is nulled, because the handler is removed through
        // that instance.
        BreadCrumb.OnPartClicked -= PopBreadCrumb;
        
        BreadCrumb = null;
        Api = default;

        CurrentImportables.Clear();
        CurrentlyLoadingFiles.Clear();
        
        SetPreAndPostLoadingAction(null, null);
        _menuStateToken = null;
    }

    public virtual void AccessFolder(ImportableFolder folder)
    {
        CurrentImportables.Clear();
        CurrentlyLoadingFiles.Clear();
    }
    
    public void SetPreAndPostLoadingAction(Action preLoadAction, Action postLoadAction)
    {
        _preLoadAction = preLoadAction;
        _postLoadAction = postLoadAction;
    }
    public void SetBreadCrumbActive(bool isActive)
    {
        BreadCrumb.gameObject.SetActive(isActive);
    }
    /// <summary>
    /// Async void, so callers cannot await it. The method yields once per loop until the API
    /// reports it is authenticated, then publishes SignedIn and calls Startup again.
    /// </summary>
    public async void SignIn()
    {
        if (!Api.Authenticated)
        {
            Api.SignIn();
        }
        
        while (!Api.Authenticated)
        {
            await Task.Yield();
        }
        
        SignedIn.Value = Api.Authenticated;
        Startup();
    }

    public void SignOut()
    {
        Api.SignOut();
        
        SignedIn.Value = Api.Authenticated;
        // A load that is still awaiting sees SignedIn as false when it resumes, drops its result
        // and clears the stack again.
        BreadCrumbStack.Clear();
    }

    /// <summary>
    /// The listing is cleared and the pre-load hook runs before the await. The crumb is drawn
    /// without the new level until the load succeeds. For example, if folder A is opened and then
    /// folder B before A returns, A's token no longer matches. A's response is then dropped and
    /// only its post-load hook runs.
    /// </summary>
    protected async void AdvanceMenuAsync<U>(string crumb, Func<Task<U>> asyncAction, Action<U> action)
    {
        CurrentImportables.Clear();
        CurrentlyLoadingFiles.Clear();
        
        _preLoadAction?.Invoke();
        UpdateBreadCrumb();

        var myMenuStateToken = new object();
        _menuStateToken = myMenuStateToken;
            
        if (!SignedIn.Value)
        {
            BreadCrumbStack.Clear();
            _postLoadAction?.Invoke();
            return;
        }
            
        var response = await asyncAction();

        if (!SignedIn.Value)
        {
            BreadCrumbStack.Clear();
            _postLoadAction?.Invoke();
            return;
        }
        
        if (HasMenuStateChanged(myMenuStateToken))
        {
            _postLoadAction?.Invoke();
            return;
        }

        _postLoadAction?.Invoke();
        action(response);

        // Pushed only after action has consumed the response, so a failed or superseded load never
        // adds a crumb.
        BreadCrumbStack.Push(new NamedAction(crumb, () => AdvanceMenuAsync(crumb, asyncAction, action)));
            
        UpdateBreadCrumb();
    }
    
    /// <summary>
    /// Reference comparison, so a token matches only the object stored by the most recent
    /// AdvanceMenuAsync.
    /// </summary>
    protected bool HasMenuStateChanged(object token) { return token != _menuStateToken; }
    /// <summary>
    /// Index 0 is the oldest crumb (the root), as the bread crumb shows them, root first. Clicking the
    /// current crumb, or having one crumb or fewer, does nothing.
    /// </summary>
    protected void PopBreadCrumb(int toIndex)
    {
        // Example: with 4 crumbs (indices 0 to 3, where 3 is the current one), clicking 1 pops
        // until 2 remain, leaving crumb 1 on top.
        if (BreadCrumbStack.Count <= 1 || toIndex == BreadCrumbStack.Count - 1)
        {
            return;
        }

        OnBreadCrumbed();
            
        while (BreadCrumbStack.Count > toIndex + 1)
        {
            BreadCrumbStack.Pop();
        }
            
        // The action restarts the load, and its synchronous part runs here. The crumb is then
        // popped, because the reload pushes it back when it finishes.
        BreadCrumbStack.Peek().Action();
        BreadCrumbStack.Pop();
    }
        
    protected bool ApplyBreadCrumb()
    {
        if (BreadCrumbStack.Count <= 0)
        {
            return false;
        }
            
        // Re-runs the current level by the same invoke-then-pop pattern. It returns false when
        // there is no crumb to replay.
        OnBreadCrumbed();
        BreadCrumbStack.Peek().Action();
        BreadCrumbStack.Pop();
        return true;
    }
        
    protected void UpdateBreadCrumb()
    {
        // Stack enumerates from the top, so Reverse puts the root first and makes each displayed
        // position equal the index that PopBreadCrumb receives.
        BreadCrumb.Set(BreadCrumbStack.Reverse().ConvertAllToArray(x => x.Name));
    }
}
