/*
 * Orders a season's episodes in a list, with count, lookup, append, clear and non-generic
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;

public class SeasonMeta : IEnumerable
{

    public int number;
    public string name;
    public bool isValid;
    public List<EpisodeMeta> myEpisodes = new List<EpisodeMeta>();

    public int Count
    {
        get { return myEpisodes.Count; }
    }

    /// <summary>
    /// Uses n as a zero-based list index, not as EpisodeMeta.number. An index outside the list
    /// makes the List indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public EpisodeMeta getEpisodeByNumber(int n)
    {
        return myEpisodes[n];
    }

    public void addEpisode(EpisodeMeta e)
    {
        myEpisodes.Add(e);
    }

    public IEnumerator GetEnumerator()
    {
        return myEpisodes.GetEnumerator();
    }
    public void Clear()
    {
        myEpisodes.Clear();
    }
}
