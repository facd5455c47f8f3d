/*
 * User roles numbered in steps of 500 from Trainee, which leaves gaps between them; Unknown is
 * zero, so default(UserRole) is Unknown.
 */
using System.Text.Json.Serialization;
using Syvelio.Cloud.Utilities;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Models;

[JsonConverter(typeof(GracefulStringEnumConverter<UserRole>))]
public enum UserRole
{
    Unknown = 0,
    Trainee = 1000,
    Instructor = 1500, 
    Administrator = 2000,
    SharedDataEditor = 2500
}
