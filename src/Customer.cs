/*
 * Plain data holder for a customer's integer id, name and surname.
 */
namespace ComponenteBroker
{
    class Customer
    {
        public int id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
    }
}
