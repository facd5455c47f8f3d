using System;

namespace Syvelio.Lobby.ViewModels;

/// <summary>
/// ワークスペースカードを表す不変レコード。
/// </summary>
/// <param name="Title">ワークスペースの名称。</param>
/// <param name="PlayerCount">参加人数。</param>
/// <param name="CreatedAt">ワークスペースの作成日時。</param>
/// <param name="ScenarioName">使用するシナリオ名。</param>
/// <param name="CreatedByName">作成者の名称。</param>
/// <param name="JoinCode">ワークスペース参加用の招待コード。</param>
/// <param name="RoomContainerId">ワークスペースの識別子。</param>
/// <param name="Language">ワークスペースの読込時に使用する言語コード。</param>
public record WorkspaceCardViewModel(string Title, int PlayerCount, DateTime CreatedAt, string ScenarioName, string CreatedByName, string JoinCode, string RoomContainerId, string Language)
{
}
