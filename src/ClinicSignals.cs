/*
 * Clinic scene signals. Generic arguments are the payloads; ClinicTipsSignal, for example, carries
 * an item id and a show or hide flag.
 */
using UnityEngine;
using strange.extensions.signal.impl;

public class ClinicTipsSignal : Signal<GameClinicItemId,bool>
{

}

public class ClinicHandSignal : Signal<bool>
{ }

public class ClinicResetAnim : Signal<bool> 
{ }

public class ClinicPlayAnim : Signal<GameClinicItemId>
{ }

public class ClinicItemDragSingal : Signal<bool>
{ }

public class ClinicPlayWinAnim : Signal
{ }

public class ClinicItemComplete : Signal
{ }
