/// <summary>
/// Sound event IDs numbered 0 to 26 in declaration order, as the trailing comments show. Groups run
/// one-shot effects, begin/loop/end clips, background music clips and states, then plant and void
/// blob events.
/// </summary>
public enum SoundEvents
{
	FX_Jump, //0
	FX_Dash,  // 1 
	FX_DashReset,//2 
	FX_Death, //3 
	FX_SmallBlop, //4 
	FX_BigBlob, //5 
	FX_Footstep,//6 
	FX_GhostDeath,//7 

	FX_Clip_FirePlant_Begin, //8 
	FX_Clip_FirePlant_Loop,//9 
	FX_Clip_VoidBlob_Begin,//10 
	FX_Clip_VoidBlob_Loop,//11 
	FX_Clip_VoidBlob_End, //12 

	BGM_Clip_Light,//13 
	BGM_Clip_Dark,//14 
	BGM_Clip_Psych,//15 
	BGM_Main, //16 
	Stop_BGM, //17 
	BGM_Main_StateGroup, //18
	BGM_Main_StateLight,//19 
	BGM_Main_StateDark,//20 
	BGM_Main_StatePsych,//21 
	
	FX_Event_FirePlant, //22 
	FX_Event_StopFirePlant, //23 
	FX_Event_EnterVoidBlob, //24 
	FX_Event_ExitVoidBlob,//25 
	FX_Event_ExitVoidBlob_OnReset,//26 
}
