/*
 * Describes one map location: its id, name, image, map position and the sub-locations that make up
 * its quests.
 */
using System.Collections.Generic;
using System;

public class LocationMeta
{
    public string id;
    public int pages;
    public string name;
    public int locationIdx;
    public int defaultLocked;
    public Uri imgUrl;
    public string imgName;
    public int posX;
    public int posY;
    public List<SubLocationMeta> subLocations = new List<SubLocationMeta>();
}
