/*
 * Declares an enum of five list choices, numbered from zero.
 */
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

enum activeWindowList
{
    newList,
    recentList,
    eventList,
    friendsList,
    /// <summary>
    /// Has underlying value 4, after the four list values.
    /// </summary>
    none,
}
