/*
 * Callback type for scheduled events that takes no arguments and returns nothing.
 */
using UnityEngine;

public delegate void ScheduledEventMethod();
