/*
 * Base protocol whose constructor, lifecycle, tick, response and delegate-registration methods all
 * have empty bodies, so calls have no effect; they are not virtual, so subclasses can hide them
 * but not override them.
 */
using UnityEngine;

public abstract class AbstractProtocolWelvavel : IProtocolWelvavel
{

	public AbstractProtocolWelvavel()
	{
	}

	public void init(ProtocolConfigWelvavel config)
	{
	}

	public void startGame()
	{
	}

	public void pauseGame()
	{
	}

	public void resumeGame()
	{
	}

	public void processPhysicsTick()
	{
	}

	public void processFrame()
	{
	}

	public void processPhysicsAndFrame()
	{
	}

	public void processCorrectResponse()
	{
	}

	public void processIncorrectResponse()
	{
	}

	public void addGameCompleteDelegate(GameCompleteDelegate gameCompleteDelegate)
	{
	}
}
