/// <summary>
/// Which profile value a ProfileInfoPrefab row shows and edits.
/// </summary>
public enum ProfileInfoPrefabEnum
{
    Firstname,
    Username,
    Birthdate,
    Bio,
    Postalcode,
    Email,
    CashoutEmail,
    Password
}
