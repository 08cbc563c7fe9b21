/*
 * Persists workspace, event and clip data. It subscribes to change events on the three controllers
 * and to save messages from the global dispatcher, then calls the matching ContextDataSaver
 * method. Each save reads the controller's current context at the moment the event fires. Saves
 * start inside async lambdas and an async void handler, so whoever raised the event does not wait
 * for them. ForceSaveAllAsync adds an explicit save for whichever explorer panel is showing, with
 * a flag that turns overlapping calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nenuacho.SimpleMessenger.Scripts;

public class ContextChangeTracker : IEntityContextSource
{
    public Action<List<IEntityContext>, IEntityContextSource> OnEntitiesContextChanged { get; set; }

    private readonly DBMaintenance _dBMaintenance;
    private readonly ContextDataSaver _saver;
    private readonly ContextDataLoader _loader;

    private WorkspaceController _workspaceController;
    private EventController _eventController;
    private ClipController _clipController;

    /// <summary>
    /// Set only while ForceSaveAllAsync runs. The event-driven save paths neither check nor set it.
    /// </summary>
    private bool _isSaving;
    
    public ContextChangeTracker(DBMaintenance dBMaintenance, ContextDataSaver saver, ContextDataLoader loader, WorkspaceController workspaceController, EventController eventController, ClipController clipController)
    {
        _dBMaintenance = dBMaintenance;
        _saver = saver;
        _loader = loader;
        _workspaceController = workspaceController;
        _eventController = eventController;
        _clipController = clipController;

        SubscribeToWorkspaceEvents();
        SubscribeToEventEvents();
        SubscribeToClipEvents();
        
        // The subscription is made in the constructor, so the tracker reacts to save messages from
        // the moment it is built.
        Dispatcher.Default.Sub<NeedSaveMsg>(OnPropPanelClosed);
    }

    /// <summary>
    /// Messages with NeedSave false are dropped. Otherwise the save depends on the panel showing at
    /// that moment, and panels other than Event and Clip save nothing.
    /// </summary>
    private async void OnPropPanelClosed(NeedSaveMsg obj)
    {
        if(!obj.NeedSave) return;
        
        switch (ExplorerPanelSwitcher.CurrentPanel)
        {
            case ExplorerPanelType.Event:
                await _saver.SaveAllEntitiesAsync(_eventController.GetContext);
                break;
            case ExplorerPanelType.Clip:
                await _saver.SaveClipContentAsync(_clipController.GetContext);
                break;
        }
    }

    private void SubscribeToWorkspaceEvents()
    {
        _workspaceController.OnWorkspaceChanged += async () =>
        {
            // A workspace change saves the event list as a whole, with the constant 1 as the
            // saver's first argument.
            await _saver.SaveAllEventsAsync(1, _workspaceController.GetContext.EventsContext);
        };
        
        _workspaceController.OnEventUIClicked += async (EventContext context) =>
        {
            await _saver.SaveUserAsync(1, context);
        };

        _workspaceController.OnEventCreated += async (EventContext context) =>
        {
            await _saver.SaveEventCreatedAsync(context);
        };

    }
    
    
    private void SubscribeToEventEvents()
    {
        _eventController.OnEventChanged += async () =>
        {
            // Any change to the open event saves all of its entities, not just the one that
            // changed.
            await _saver.SaveAllEntitiesAsync(_eventController.GetContext);
        };
        _eventController.OnEventQuit += async (EventContext _) =>
        {
            await _saver.SaveEventAsync(1, _eventController.GetContext);
        };
    }

    private void SubscribeToClipEvents()
    {
        _clipController.OnNewEntityAdded += async () =>
        {
            await _saver.SaveClipContentAsync(_clipController.GetContext);
        };

        _clipController.OnEntityDeleted += async (_) =>
        {
            await _saver.SaveClipContentAsync(_clipController.GetContext);
        };
        _clipController.OnQuitButtonClicked += async () =>
        {
            await _saver.SaveClipContentAsync(_clipController.GetContext);
        };
        // Opening a clip saves the enclosing event, using the event controller's context rather
        // than the clip argument.
        _clipController.OnClipOpened += async (_) =>
        {
            await _saver.SaveEventAsync(1, _eventController.GetContext);
        };
    }

    public async Task ForceSaveAllAsync()
    {
        // A call made while another is still running returns at once without saving.
        if (_isSaving) return;

        _isSaving = true;
        
        try
        {
            switch (ExplorerPanelSwitcher.CurrentPanel)
            {
                case ExplorerPanelType.Clip:
                    await _saver.SaveClipContentAsync(_clipController.GetContext);
                    break;

                case ExplorerPanelType.Event:
                    await _saver.SaveEventAsync(1, _eventController.GetContext);
                    break;

                case ExplorerPanelType.Workspace:
                    await _saver.SaveAllEventsAsync(1, _workspaceController.GetContext.EventsContext);
                    break;
            }
        }
        finally
        {
            // The flag is reset in finally, so a save that throws does not block later calls.
            _isSaving = false;
        }
    }
}
