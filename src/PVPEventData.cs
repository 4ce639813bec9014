/*
 * Plain data for one PVP event: its dates, text, cost and cost type.
 */
using UnityEngine;
using System;

public class PVPEventData
{
	public bool isActive;
	public int eventType;
	public string objectId;
	public string title;
	public string desc;
	public DateTime endDate;
	public DateTime startDate;
	public int cost;
	public int costType;

	public PVPEventData ()
	{

	}
}
