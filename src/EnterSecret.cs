/*
 * Starts the secret level once this element has been held down for over eight seconds, counting
 * only presses begun while the game is solved; releasing cancels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EnterSecret : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	private float pressDownTime = -1;
	
	public void OnPointerDown(PointerEventData pointerEventData)
	{		
		if(Menu.isGameSolved())
		{
			pressDownTime = Time.time;
		}
	}
	
	public void OnPointerUp(PointerEventData pointerEventData)
	{
		pressDownTime = -1;
	}
	
	void Update()
	{
		if(Time.time - pressDownTime > 8f && pressDownTime >= 0)
		{
			Menu.runSecretLevel();
		}
	}
	
}
