namespace Online.Shared.Utils
{
    /// <summary>
    /// Contains a value and a boolean to check if its valid or needs update
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Validator<T>
    {
        private bool isValid;
        private T value;

        /// <summary>
        /// Create an invalid Validator with a default value.
        /// </summary>
        public Validator()
        {
            // default is null for reference types and zero for value types. The holder stays
            // invalid until Validate or SetState is called.
            value = default;
            isValid = false;
        }

        /// <summary>
        /// Create a Validator with a value, valid if the value is not null.
        /// </summary>
        /// <param name="_value"></param>
        public Validator(T _value)
        {
            value = _value;
            // For non-nullable value types this comparison is always true, so new
            // Validator<int>(0) starts valid. Only a null reference or an empty nullable starts
            // invalid.
            isValid = _value != null;
        }

        /// <summary>
        /// Checks in the value is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return isValid;
        }

        /// <summary>
        /// Set the value to be valid.
        /// </summary>
        public void Validate()
        {
            isValid = true;
        }

        /// <summary>
        /// Set the value to be invalid.
        /// </summary>
        public void Invalidate()
        {
            isValid = false;
        }

        /// <summary>
        /// Set the state of the value.
        /// </summary>
        /// <param name="_isValid"></param>
        public void SetState(bool _isValid)
        {
            isValid = _isValid;
        }

        /// <summary>
        /// Get the contained value.
        /// </summary>
        /// <returns></returns>
        public T Get()
        {
            return value;
        }

        /// <summary>
        /// Get the contained value with a boolean checking if its valid or not.
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        public bool TryGet(out T _value)
        {
            // The value is handed out even when invalid, so callers must check the returned flag
            // before using it.
            _value = value;
            return isValid;
        }

        /// <summary>
        /// Set the contained value without changing its validity.
        /// </summary>
        /// <param name="_value"></param>
        public void Set(T _value)
        {
            // Validity is left as is, so setting null on a valid holder keeps it valid.
            value = _value;
        }

        /// <summary>
        /// Set the contained value to a given value and set its validaty.
        /// </summary>
        /// <param name="_value"></param>
        /// <param name="_isValid"></param>
        public void Set(T _value, bool _isValid)
        {
            Set(_value);
            SetState(_isValid);
        }
    }
}
