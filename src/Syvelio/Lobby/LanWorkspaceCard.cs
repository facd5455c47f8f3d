/*
 * Displays one LAN game's details on a card and forwards Join button presses to a handler supplied
 * by Populate. _Ready subscribes the button, and Populate fills the labels and stores the handler;
 * pressing Join before Populate does nothing because the handler is still null.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;


namespace Syvelio.Lobby;

// Card for Joining LAN Games
public partial class LanWorkspaceCard : PanelContainer
{
    [Export] private Label _title;
    [Export] private Label _playerCount;
    [Export] private Label _date;
    [Export] private Label _creator;
    [Export] private Label _joinCode;
    [Export] private Button _join;
    
    Action _joinHandler;
    
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _join);
        
        _join.Pressed += OnJoinPressed;
    }
    
    public void Populate(string title, int playerCount, string date, string creatorName, string sceneName, Action joinHandler)
    {
        AssertionExceptionCustom.AssertNotNull(this, _title);
        AssertionExceptionCustom.AssertNotNull(this, _playerCount);
        AssertionExceptionCustom.AssertNotNull(this, _date);
        AssertionExceptionCustom.AssertNotNull(this, _creator);
        AssertionExceptionCustom.AssertNotNull(this, _joinCode);
        
        _title.Text = title;
        // With 3 players this shows "3 of N", where N is the session maximum constant.
        _playerCount.Text = $"{playerCount} of {Foundation.Constants.MaxPlayersPerSession}";
        _date.Text = date;
        _creator.Text = creatorName;
        _joinCode.Text = sceneName;

        // Repopulating replaces the previous handler, so only the latest one runs.
        _joinHandler = joinHandler;
    }
    
    private void OnJoinPressed()
    {
        _joinHandler?.Invoke();
    }
}
