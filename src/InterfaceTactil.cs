/*
 * Touch-input variant of Interface that only passes the world and circuit to its base.
 */
using UnityEngine;

public class InterfaceTactil : Interface 
{
	//------------------------------------------------------------------------
	public InterfaceTactil(World _world, Circuit _circuit) : base(_world, _circuit)
	{
	}
	
	//------------------------------------------------------------------------
	class TouchInfo
	{
		
	}
}
