/*
 * Groups the locations that belong to one numbered episode, with a validity flag.
 */
using System.Collections.Generic;

public class EpisodeMeta {
    public int number;
    public int name;
    public bool isValid;
    public List<LocationMeta> locationsList = new List<LocationMeta>();
}
