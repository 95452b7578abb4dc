using System;
using System.Collections.Generic;

/// <summary>
/// The full user record, as the signed-in user sees it.
/// </summary>
[Serializable]
public class User : MinimalUser
{
    public string email;
    public string cash_out_email;
    public string birthdate;
    public string gender;
    public string mailing_line_1;
    public string mailing_line_2;
    public string mailing_city;
    public string mailing_province;
    public string mailing_postal_code;
    public string mailing_country;
    public List<int> interests = new List<int>();
    public bool is_brivira_manager;
}
