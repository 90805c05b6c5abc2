/*
 * Runs two kinds of hint: one flashes wrongly placed circuit pieces until their flashing ends, the
 * other places or corrects a single piece using its valid clip and loop count. Activate spends one
 * charge from NumShowError or NumColocaBien and does nothing when that count is zero. The flashing
 * hint goes through SetState, which marks pieces and keeps them in three lists, and Update, called
 * each frame, which waits for the flash to finish, unmarks every listed piece and returns to
 * State.None. Both hints set the level's HintsUsed flag.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

public class Comodines
{
    //-----------------------------------------------------------------------------
    enum State
    //-----------------------------------------------------------------------------
    {
        None,
        ShowingFichasMalColocadas,
    }

    //-----------------------------------------------------------------------------
    public enum Type
    //-----------------------------------------------------------------------------
    {
        None,
        ShowFichasMalColocadas,
        ColocaFichaAleatoriaPosicionCorrecta,
    }

    State mState = State.None;
    /// <summary>
    /// Pieces currently flashed as wrong, one list per piece kind; filled by SetState and emptied
    /// by Update once the flash ends.
    /// </summary>
    List<ClipContainer> mFichasMalColocadas = new List<ClipContainer>();
    List<Switcher> mSwitcherMalColocado = new List<Switcher>();
    List<NodesLooper> mNodesLooperMalColocado = new List<NodesLooper>();
    /// <summary>
    /// Remaining charges of each hint; set from outside through NumShowError and NumColocaBien and
    /// decremented by Activate.
    /// </summary>
    int mNumShowError = 0;
    int mNumColocaBien = 0;

    //-----------------------------------------------------------------------------
    public void Activate(Type _type)
    //-----------------------------------------------------------------------------
    {
        switch (_type)
        {
            case Type.ShowFichasMalColocadas:
                if (mNumShowError > 0)
                {
                    // The state is set before the charge is taken, so the charge is spent even
                    // when no wrong piece exists and SetState falls straight back to None.
                    SetState(State.ShowingFichasMalColocadas);
                    mNumShowError--;
                    World.Instance().LevelStatistics.HintsUsed = true;
                }
                break;

            case Type.ColocaFichaAleatoriaPosicionCorrecta:
                if (mNumColocaBien > 0)
                {
                    // Buscar posiciones vacías del circuito a las que les falte alguna ficha
                    List<ClipContainer> posiblesPosiciones = new List<ClipContainer>();
                    foreach (ClipContainer cc in World.Instance().Circuit.ClipContainers)
                    {
                        // A container holding the right clip but the wrong loop count takes
                        // priority: only its loop count is corrected, the candidate list is
                        // cleared and the scan stops, so no random clip is placed in that
                        // activation.
                        if (cc.TrackSwitchActive && cc.Clip != null && cc.Clip.ClipIdx == cc.mClipValid
                            && cc.LoopTimes != cc.mLoopTimesValid)
                        {
                            posiblesPosiciones.Clear();
                            cc.LoopTimes = cc.mLoopTimesValid;
                            cc.OnClipParticles();
                            if (cc.LoopTimes > 1)
                            {
                                cc.ShowLoopValue();
                            }
                            break;
                        }
                        else if (cc.Clip == null && cc.TrackSwitchActive)
                        {
                            // Empty containers on an active track become candidates for the random
                            // placement.
                            posiblesPosiciones.Add(cc);
                        }
                    }

                    // Elegir una aleatoria
                    if (posiblesPosiciones.Count > 0)
                    {
                        // Random.Range with integers excludes the upper bound, so idx runs from 0
                        // to Count - 1; e.g. three candidates give 0, 1 or 2.
                        int idx = UnityEngine.Random.Range(0, posiblesPosiciones.Count);
                        // Only a clip not yet in use whose index equals the container's valid clip
                        // is placed; if none is returned the board stays as it was.
                        Clip clip = World.Instance().Circuit.GetUnusedClipByIdx(posiblesPosiciones[idx].mClipValid);
                        if (clip != null)
                        {
                            posiblesPosiciones[idx].Clip = clip;
                            posiblesPosiciones[idx].LoopTimes = posiblesPosiciones[idx].mLoopTimesValid;
                            clip.OnClipMove();
                            if (posiblesPosiciones[idx].LoopTimes > 1)
                            {
                                posiblesPosiciones[idx].ShowLoopValue();
                            }
                        }
                    }
                    // The charge is spent whether or not a piece was placed or corrected.
                    mNumColocaBien--;
                    World.Instance().LevelStatistics.HintsUsed = true;
                }
                break;
        }
    }

    //-----------------------------------------------------------------------------
    public void Update()
    //-----------------------------------------------------------------------------
    {
        // Cuando ya ha terminado de parpadear limpio la información
        switch (mState)
        {
            case State.ShowingFichasMalColocadas:
                {
                    bool finished = false;
                    // Only the first entry of each list is polled; as soon as the first entry of
                    // any non-empty list has stopped flashing, the whole hint ends.
                    if (mFichasMalColocadas.Count > 0 && !mFichasMalColocadas[0].IsPlayingComodinFichaMalPuesta())
                    {
                        finished = true;
                    }
                    else if (mSwitcherMalColocado.Count > 0 && !mSwitcherMalColocado[0].IsPlayingComodinFichaMalPuesta())
                    {
                        finished = true;
                    }
                    else if (mNodesLooperMalColocado.Count > 0 && !mNodesLooperMalColocado[0].IsPlayingComodinFichaMalPuesta())
                    {
                        finished = true;
                    }

                    if (finished)
                    {
                        // Every marked piece across all three lists is unmarked and each list
                        // emptied before returning to None.
                        foreach (ClipContainer cc in mFichasMalColocadas)
                        {
                            cc.ShowComodinFichaMalPuesta(false);
                        }
                        mFichasMalColocadas.Clear();

                        foreach (Switcher switcher in mSwitcherMalColocado)
                        {
                            switcher.ShowComodinFichaMalPuesta(false);
                        }
                        mSwitcherMalColocado.Clear();

                        foreach (NodesLooper nodesLooper in mNodesLooperMalColocado)
                        {
                            nodesLooper.ShowComodinFichaMalPuesta(false);
                        }
                        mNodesLooperMalColocado.Clear();

                        SetState(State.None);
                    }
                }
                break;
        }
    }

    //-----------------------------------------------------------------------------
    void SetState(State _state)
    //-----------------------------------------------------------------------------
    {
        mState = _state;

        // Entering None needs no work; only ShowingFichasMalColocadas scans the circuit and marks
        // pieces.
        switch (mState)
        {
            case State.ShowingFichasMalColocadas:
                {
                    Circuit circuit = World.Instance().Circuit;
                    
                    // Only the container list is emptied here; the switcher and looper lists rely
                    // on Update having emptied them when the previous flash ended.
                    mFichasMalColocadas.Clear();
                    foreach (ClipContainer cc in circuit.ClipContainers)
                    {
                        // A container counts only when it is on an active track, holds a clip and
                        // fails IsValid, so empty containers are never flashed.
                        if (cc.TrackSwitchActive && cc.Clip != null && !cc.IsValid())
                        {
                            mFichasMalColocadas.Add(cc);
                            cc.ShowComodinFichaMalPuesta(true);
                        }
                    }

                    foreach (Switcher switcher in circuit.Switchers)
                    {
                        if (switcher.TrackSwitchActive && !switcher.IsValid())
                        {
                            mSwitcherMalColocado.Add(switcher);
                            switcher.ShowComodinFichaMalPuesta(true);
                        }
                    }

                    foreach (NodesLooper nodesLooper in circuit.NodesLoopers)
                    {
                        if (nodesLooper.TrackSwitchActive && !nodesLooper.IsValid())
                        {
                            mNodesLooperMalColocado.Add(nodesLooper);
                            nodesLooper.ShowComodinFichaMalPuesta(true);
                        }
                    }

                    // Si no ha encontrado ninguna ficha mal posicionada, no tiene sentido activar el flasheo
                    if (mFichasMalColocadas.Count == 0
                        && mSwitcherMalColocado.Count == 0
                        && mNodesLooperMalColocado.Count == 0)
                    {
                        // With nothing to flash the state drops straight back to None, so Update
                        // never waits on empty lists.
                        SetState(State.None);
                    }
                }
                break;
        }
    }

    //-----------------------------------------------------------------------------
    public int NumShowError
    //-----------------------------------------------------------------------------
    {
        // Number of flash-wrong-pieces hints left; any value set is stored without bounds.
        get
        {
            return mNumShowError;
        }
        set
        {
            mNumShowError = value;
        }
    }

    //-----------------------------------------------------------------------------
    public int NumColocaBien
    //-----------------------------------------------------------------------------
    {
        // Number of place-a-piece hints left; any value set is stored without bounds.
        get
        {
            return mNumColocaBien;
        }
        set
        {
            mNumColocaBien = value;
        }
    }
}
