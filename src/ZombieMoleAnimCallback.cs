    /*
     * Forwards animation events from the mole's animated model to the ZombieMoleLogic and
     * ZombieMoleAttack components on its parents. Each public method matches one animation event
     * name and makes exactly one call.
     */
    using UnityEngine;

    public class ZombieMoleAnimCallback : ZombieAnimCallback
    {
        private ZombieMoleLogic mole_logic;
        private ZombieMoleAttack mole_attack;
        
        protected override void Awake()
        {
            // Both references are looked up on the parents once, here, so these components must
            // exist when Awake runs.
            mole_logic = transform.GetComponentInParent<ZombieMoleLogic>();
            mole_attack = transform.GetComponentInParent<ZombieMoleAttack>();
        }

        public void Zombie_Mole_Dig_In_Begin()
        {
            mole_logic.BeginEnterUnderground();
        }

        public void Zombie_Mole_Dig_In()
        {
            mole_logic.EnterUnderground();
        }

        public void Zombie_Mole_Dig_Out()
        {
            mole_logic.ExitUnderground();
        }

        public void Zombie_Mole_WavingInAir()
        {
            mole_logic.BeginAirWave();
        }

        public void Zombie_Mole_Prepare_Throw()
        {
            mole_attack.OnRangedAttackChargeAnimStart();
        }

        public void Zombie_Mole_Head_Out()
        {
            mole_logic.HeadOut();
        }
    }
