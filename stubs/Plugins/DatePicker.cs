// Stand-in for the DatePicker UI component: it holds a date, set by its UI or by the host's part, and
// GetDateTime returns it.
using System;
using UnityEngine;

public class DatePicker : MonoBehaviour
{
    public DateTime Date = DateTime.Today;

    public DateTime GetDateTime()
    {
        return Date;
    }
}
